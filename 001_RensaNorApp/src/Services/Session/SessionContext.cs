/*
 * Holds the state of one identification session between two parties: the session code, its expiry,
 * and a SessionPart each for the local user (Me) and the other side (Counterpart). Identification
 * and PushData carry a party's details as received. SessionPart has one setter for each source
 * (sign-in result, push payload, identification, stored event), which copies the fields, marks the
 * part initialized and, for some sources, marks it identified. SessionPart is observable, and its
 * computed properties choose the label, logo and image shown for the party.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.UI.Events.DataModel;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using AppResources = RensaNor.App.AppResources;

namespace RensaNor.App.Services.Session
{
public class Identification
{
    public string Code { get; set; }
    public string OrganizationName { get; set; }
    public string Name { get; set; }
    public string Role { get; set; }
    public string ImageUrl { get; set; }
    public TimeSpan? ExpiresIn { get; set; }
    public string PartnerOrganizationName { get; set; }
    public string PartnerImageUrl { get; set; }
    public string Source { get; set; }
}
    public class PushData
    {
        public string Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string OrganizationName { get; set; }
        public string Role { get; set; }
        public string ImageUrl { get; set; }
        public string Source { get; set; }
    }

    public class PushRecieved
    {
    }

    [Service(typeof(ISessionContext), ServiceLifetime.Singleton)]
	public class SessionContext : ISessionContext
	{
		public string Code { get; set; }
        public bool IsManualCode { get; set; }
        public bool IsOpenedFromHistory { get; set; }

        public DateTimeOffset? ExpiresAt { get; private set; }

        public SessionPart Counterpart { get; set; } = new SessionPart();
        public SessionPart Me { get; set; } = new SessionPart();

        /// <summary>
        /// Everything ClearAllButTheInitialSessionSetup resets is reset here too; in addition, Me
        /// is replaced and the new code is stored.
        /// </summary>
        public void Clear(string code)
        {
            ClearAllButTheInitialSessionSetup();
            Me = new SessionPart();
            Code = code;
        }

        /// <summary>
        /// Code, and Me's name, organization and images, are kept. Counterpart is replaced and Me
        /// loses only its identification flags.
        /// </summary>
        public void ClearAllButTheInitialSessionSetup()
        {
            Counterpart = new SessionPart();
            ExpiresAt = null;
            IsOpenedFromHistory = false;
            IsManualCode = false;
            Me.ClearIdentification();
        }

        /// <summary>
        /// Turns a relative lifetime into an absolute time on the device clock. For example, an
        /// ExpiresIn of five minutes read at 12:00 gives an ExpiresAt of 12:05; null clears the
        /// expiry.
        /// </summary>
        public void SetExpiresAt(TimeSpan? ExpiresIn)
        {
            if (!ExpiresIn.HasValue)
            {
                ExpiresAt = null;
            }
            else
            {
                ExpiresAt = DateTimeOffset.Now + ExpiresIn.Value;
            }
        }
    }

    public class SessionPart : ObservableObject
	{
        public string PhoneNumber { get; set; }
        public string FormattedPhoneNumber { get { return PhoneNumber.ToFormattedPhone(); } }
        private string _organizationName;
        /// <summary>
        /// IsOrganization and IsPrivate are computed from this name, so the setter raises change
        /// notifications for both.
        /// </summary>
        public string OrganizationName { get => _organizationName; set { _organizationName = value; OnPropertyChanged(nameof(IsPrivate)); OnPropertyChanged(nameof(IsOrganization)); } }
        public string Name { get; set; }
        public string Role { get; set; }
        public string ImageUrl { get; set; }
        public bool IsOnBehalfOf { get { return PartnerOrganizationId.HasValue || PartnerOrganizationName.HasValue(); } }
        public Guid? PartnerOrganizationId { get; set; }
        public string PartnerOrganizationName { get; set; }
        public string PartnerImageUrl { get; set; }
        public bool HasSeenIdentification { get; set; } //set to true when reply was opened the first time(comming from notice)

        bool _isIdentified;
        public bool IsIdentified { get => _isIdentified; private set { _isIdentified = value; OnPropertyChanged(nameof(IsIdentified)); } }
        public DateTimeOffset IdentificationTime { get; set; }
        public bool IsSessionCreator { get; set; }
        public bool IsOrganization { get => OrganizationName.HasValue(); }
        public bool IsPrivate { get => !IsOrganization; }
		public bool IsInitialized { get; private set; }
        public AuthMethod IdentifiedWith { get; set; }
		/// <summary>
		/// Freja and BankId show their localized names. Any other method shows the role and
		/// organization: Role "Nurse" with organization "Clinic" gives "Nurse, Clinic", and with no
		/// role just the organization name. An unidentified part gives an empty string.
		/// </summary>
		public string IdentifiedWithString { get {
				if (!IsIdentified) { return string.Empty; }
                if(IdentifiedWith == AuthMethod.Freja)
                {
                    return AppResources.Freja;
                }
                else if(IdentifiedWith == AuthMethod.BankId)
                {
                    return AppResources.BankId;
                }

                if(Role.HasValue())
                {
                    return Role + ", " + OrganizationName;
                }else
                {
                    return OrganizationName;
                }
            } }
		/// <summary>
		/// Chooses in the same order as IdentifiedWithString: null when not identified, then the
		/// Freja or BankId logo from application resources, then the party's image URL, otherwise
		/// null.
		/// </summary>
		public ImageSource IdentifiedWithLogo { get {
				if (!IsIdentified) { return null; }
				if(IdentifiedWith == AuthMethod.Freja) { return Application.Current.Resources["Freja07"] as ImageSource; }
				if (IdentifiedWith == AuthMethod.BankId) { return Application.Current.Resources["BankId07"] as ImageSource; }
                if(ImageUrl.HasValue())
                {
                    return ImageSource.FromUri(new Uri(ImageUrl));
                }

                return null; 
			} }

		/// <summary>
		/// Null until Init or one of the SetFrom methods has run. Organizations show ImageUrl with
		/// caching turned off, so an organization part needs an absolute ImageUrl for new Uri to
		/// accept it. Private persons show the profile glyph from the icon font.
		/// </summary>
		public ImageSource ImageSource
		{
			get
			{
				if (!IsInitialized) { return null; }
                if (IsOrganization)
                {
                    return new UriImageSource() { Uri = new Uri(ImageUrl), CachingEnabled = false };
                }
                else
                {
                    return new FontImageSource() { FontFamily = "LANNETRAIconFont", Glyph = Fonts.LANNETRAIconFontCodes.Profile, Color = Utils.ResourceHelper.GetResource<Color>("LANNETRAPrimaryDarkBlue") };
                }
			}
		}
		

		/// <summary>
		/// Sets only the name and creator flag; identification and organization details keep their
		/// earlier values.
		/// </summary>
		public void Init(string name, bool isSessionCreator = false)
		{
			IsInitialized = true;
			Name = name;
            IsSessionCreator = isSessionCreator;
		}

		/// <summary>
		/// Fills organization, name, role and image but does not mark the part identified. Partner
		/// fields are written only when the organization has a selected partner; otherwise the
		/// earlier values stay.
		/// </summary>
		public void SetFromSignInResult(SignInResult signInResult)
		{
			IsInitialized = true;
			OrganizationName = signInResult.Organization.Name;
			Name = signInResult.Name;
			Role = signInResult.Role;
			ImageUrl = signInResult.Organization.ImageUrl;
			
			if (signInResult.Organization.SelectedPartner != null)
			{
			    PartnerOrganizationId = signInResult.Organization.SelectedPartner.OrganizationId;
			    PartnerOrganizationName = signInResult.Organization.SelectedPartner.Name;
			    PartnerImageUrl = signInResult.Organization.SelectedPartner.ImageUrl;
			}
		}

        /// <summary>
        /// Push data always marks the part identified at the current time, with the method taken
        /// from Source.
        /// </summary>
        public void SetFromPushData(PushData pushData)
        {
            IsInitialized = true;
            Name = pushData.Name;
            Role = pushData.Role;
			OrganizationName = pushData.OrganizationName;
			ImageUrl = pushData.ImageUrl;

            SetAsIdentified(GetAuthMethod(pushData.Source));
        }

        /// <summary>
        /// Partner fields are overwritten even when the identification has none. A null
        /// isSessionCreator leaves IsSessionCreator unchanged.
        /// </summary>
        public void SetFromIdentification(Identification identification, bool? isSessionCreator)
        {
            IsInitialized = true;
			ImageUrl = identification.ImageUrl;
			Name = identification.Name;
			OrganizationName = identification.OrganizationName;
			Role = identification.Role;
			PartnerOrganizationName = identification.PartnerOrganizationName;
            PartnerImageUrl = identification.PartnerImageUrl;

            SetAsIdentified(GetAuthMethod(identification.Source));

			if (isSessionCreator != null)
            {
                IsSessionCreator = isSessionCreator.Value;
            }
        }

        /// <summary>
        /// The creator side is always marked identified at the event's Created time. On the reply
        /// side, only IsSessionCreator changes when there is no reply. The part is marked
        /// identified only when Replied has a value, and that time is used.
        /// </summary>
        public void SetFromEventData(EventData eventData, bool isCreator)
        {
			IsInitialized = true;
			
			if (isCreator)
			{
				IsSessionCreator = true;
				ImageUrl = eventData.Creator.ImageUrl;
				Name = eventData.Creator.Name;
				OrganizationName = eventData.Creator.OrganizationName;
				Role = eventData.Creator.Role;
                SetAsIdentified(GetAuthMethod(eventData.Creator.Source), eventData.Created);
			}
			else
			{
				IsSessionCreator = false;
				if (eventData.Reply != null)
				{
					ImageUrl = eventData.Reply.ImageUrl;
					Name = eventData.Reply.Name;
					OrganizationName = eventData.Reply.OrganizationName;
					Role = eventData.Reply.Role;
					PartnerOrganizationName = eventData.Reply.PartnerOrganizationName;
					PartnerImageUrl = eventData.Reply.PartnerImageUrl;
					HasSeenIdentification = eventData.Opened.HasValue;

					if (eventData.Reply.Replied != null)
					{
						SetAsIdentified(GetAuthMethod(eventData.Reply.Source), eventData.Reply.Replied.Value);
					}

					if (!eventData.Reply.IsSessionCodeUsed)
					{
						//set phonenumber in name if other party changed their phonenumber and noone has replied
						//--> name is stored without mask
						if (eventData.Reply.Replied == null)
						{
							PhoneNumber = eventData.Reply.Name;
						}
						else
						{
							//just set it to something in this case, it will be overwritten from the name which is without mask
							PhoneNumber = "0";
						}
					}
				}
			}
        }

        /// <summary>
        /// Only the exact lowercase strings "bankid" and "freja" match. Any other value, including
        /// null or different casing, gives AuthMethod.Undefined.
        /// </summary>
        AuthMethod GetAuthMethod(string source)
        {
            AuthMethod authMethod = AuthMethod.Undefined;
            if (source == "bankid")
            {
                authMethod = AuthMethod.BankId;
            }
            else if (source == "freja")
            {
                authMethod = AuthMethod.Freja;
            }

            return authMethod;
        }

		/// <summary>
		/// Without a time, the current device time is used. Notifications are also raised for the
		/// label and logo, because both are derived from IsIdentified and IdentifiedWith.
		/// </summary>
		public void SetAsIdentified(AuthMethod authMethod, DateTimeOffset? identificationTime = null)
        {
            IsIdentified = true;
            IdentifiedWith = authMethod;
			IdentificationTime = identificationTime ?? DateTimeOffset.Now;
            OnPropertyChanged(nameof(IsIdentified));
            OnPropertyChanged(nameof(IdentifiedWith));
            OnPropertyChanged(nameof(IdentifiedWithString));
            OnPropertyChanged(nameof(IdentifiedWithLogo));
			OnPropertyChanged(nameof(IdentificationTime));
        }

        /// <summary>
        /// Resets only the identification flags; name, organization and images stay as they are.
        /// </summary>
        public void ClearIdentification()
        {
            IsIdentified = false;
            IdentifiedWith = AuthMethod.Undefined;
            HasSeenIdentification = false;
        }
    }
}
