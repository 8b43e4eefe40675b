/*
 * Keeps the device's user profile across app restarts. Most values are read and written straight
 * through Xamarin.Essentials Preferences on every access; the basic token goes through secure
 * storage, and the ids through SettingsHelper. Computed flags combine these values into
 * registration states, and a per-day counter limits private identifications. Connected
 * organizations and partners are stored as JSON lists. Only the two Just… flags live in memory and
 * are lost on restart; Clear resets most of the stored values.
 */
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using RensaNor.App.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RensaNor.App.Services.UserContext
{
    [Service(typeof(IUserContext), ServiceLifetime.Singleton)]
    public class UserContext : IUserContext
    {
        private const string BasicTokenKey = "BasicToken";
        private const int _maxDailyIdentifications = 5;

        /// <summary>
        /// A user counts as registered either with a verified phone number or with at least one
        /// connected organization.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                return IsRegisteredPrivate || IsConnectedToAnyOrganization;
            }
        }

        public bool IsRegisteredPrivate
        {
            get
            {
                return PhoneNumber.HasValue() && PhoneNumberIsVerified;
            }
        }

        public bool IsConnectedToAnyOrganization
        {
            get
            {
                return Organizations?.Any() == true;
            }
        }

        public bool IsOnlyRegisteredPrivate
        {
            get
            {
                return IsRegisteredPrivate && !IsConnectedToAnyOrganization;
            }
        }

        /// <summary>
        /// Use this to check if we have just recently been registered as a private user.
        /// It is only set when completing guided registration.
        /// </summary>
        public bool JustRegisteredPrivate { get; set; }

        /// <summary>
        /// Use this to check if we have just have been registered as an organization user.
        /// It is only set when completing guided registration.
        /// </summary>
        public bool JustRegisteredToOrganization { get; set; }

        public bool ConsentAccepted
        {
            get
            {
                // The property name doubles as the Preferences key, so renaming the property makes
                // reads start again from the default value.
                return Preferences.Get(nameof(ConsentAccepted), false);
            }

            set
            {
                Preferences.Set(nameof(ConsentAccepted), value);
            }
        }

        public string PhoneNumber
        {
            get
            {
                return Preferences.Get(nameof(PhoneNumber), string.Empty);
            }

            set
            {
                Preferences.Set(nameof(PhoneNumber), value);
            }
        }

        public string UserLanguage
        {
            get
            {
                return Preferences.Get(nameof(UserLanguage), string.Empty);
            }

            set
            {
                Preferences.Set(nameof(UserLanguage), value);
            }
        }

        public bool PhoneNumberIsVerified
        {
            get
            {
                return Preferences.Get(nameof(PhoneNumberIsVerified), false);
            }

            set
            {
                Preferences.Set(nameof(PhoneNumberIsVerified), value);
            }
        }

        public Guid? UserId
        {
            get
            {
                return SettingsHelper.GetNullableGuid("UserId");
            }

            set
            {
                SettingsHelper.SetNullableGuid("UserId", value);
            }
        }

        /// <summary>
        /// Stored under BasicTokenKey in secure storage rather than Preferences, so both the read
        /// and the write are asynchronous.
        /// </summary>
        public Task<string> GetBasicToken()
        {
            return SettingsHelper.GetSecureValue(BasicTokenKey);
        }

        public Task SetBasicToken(string token)
        {
            return SettingsHelper.SetSecureValue(BasicTokenKey, token);
        }

        public string DeviceToken
        {
            get
            {

                return Preferences.Get(nameof(DeviceToken), string.Empty);
            }

            set
            {
                Preferences.Set(nameof(DeviceToken), value);
            }
        }

        public bool DeviceTokenRegistered
        {
            get
            {
                return Preferences.Get(nameof(DeviceTokenRegistered), false);
            }

            set
            {
                Preferences.Set(nameof(DeviceTokenRegistered), value);
            }
        }

        public Guid? DeviceId
        {
            get
            {

                return SettingsHelper.GetNullableGuid("DeviceId");
            }

            set
            {
                SettingsHelper.SetNullableGuid("DeviceId", value);
            }
        }

        /// <summary>
        /// Both counters live in Preferences, so the daily limit holds across restarts.
        /// </summary>
        private int DailyPrivateIdentificationCount
        {
            get
            {
                return Preferences.Get(nameof(DailyPrivateIdentificationCount), 0);
            }

            set
            {
                Preferences.Set(nameof(DailyPrivateIdentificationCount), value);
            }
        }

        private DateTime LastPrivateIdentification
        {
            get
            {
                return Preferences.Get(nameof(LastPrivateIdentification), DateTime.MinValue);
            }

            set
            {
                Preferences.Set(nameof(LastPrivateIdentification), value);
            }
        }

        /// <summary>
        /// The counter restarts at 1 on the first identification of a new day and otherwise goes up
        /// by one. For example, three identifications yesterday followed by one today leave the
        /// count at 1. The timestamp is written last, because IsToday must check the previous
        /// identification.
        /// </summary>
        public void IncreaseDailyPrivateIdentificationCount()
        {
            if (LastPrivateIdentification.IsToday())
            {
                DailyPrivateIdentificationCount++;
            }
            else
            {
                DailyPrivateIdentificationCount = 1;
            }

            LastPrivateIdentification = DateTime.Now;
        }

        /// <summary>
        /// Both conditions are needed: a count of 5 left over from an earlier day does not block,
        /// since the date check fails until IncreaseDailyPrivateIdentificationCount resets the
        /// count.
        /// </summary>
        public bool DailyPrivateIdentificationCountReached
        {
            get
            {
                return (DailyPrivateIdentificationCount >= _maxDailyIdentifications) && LastPrivateIdentification.IsToday();
            }
        }

        /// <summary>
        /// Each read deserializes a new list, so changes made to a returned list or its items are
        /// not stored. Writes go through the private setter, which serializes the whole list. When
        /// the key is absent, an empty list is returned.
        /// </summary>
        public List<Organization> Organizations
        {
            get
            {

                if (Preferences.ContainsKey(nameof(Organizations)))
                {
                    return JsonConvert.DeserializeObject<List<Organization>>(Preferences.Get(nameof(Organizations), string.Empty));
                }
                else
                {
                    return new List<Organization>();
                }
            }

            private set
            {
                Preferences.Set(nameof(Organizations), JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Stored and read the same way as Organizations.
        /// </summary>
        public List<Partner> Partners
        {
            get
            {

                if (Preferences.ContainsKey(nameof(Partners)))
                {
                    return JsonConvert.DeserializeObject<List<Partner>>(Preferences.Get(nameof(Partners), string.Empty));
                }
                else
                {
                    return new List<Partner>();
                }
            }

            private set
            {
                Preferences.Set(nameof(Partners), JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// A null partnerOrganizationId matches any organization with the given id. Otherwise that
        /// organization must also have the partner.
        /// </summary>
        public bool IsConnectedToOrganization(Guid organizationId, Guid? partnerOrganizationId)
        {
            return Organizations.Any(organization => organization.Id == organizationId &&
                        (partnerOrganizationId == null || organization.HasPartner(partnerOrganizationId.Value)));
        }

        /// <summary>
        /// Works on a fresh copy of the stored list. An organization with the same Id gets the new
        /// PartnerIds merged in instead of a second entry, and the whole list is written back.
        /// </summary>
        public void AddConnectedOrganization(Organization organizationToAdd)
        {
            var organizations = Organizations.ToList();
            var existing = organizations.FirstOrDefault(o => o.Id == organizationToAdd.Id);

            if (existing != null)
            {
                existing.MergePartners(organizationToAdd.PartnerIds);
            }
            else
            {
                organizations.Add(organizationToAdd);
            }

            Organizations = organizations;
        }

        /// <summary>
        /// A partner whose OrganizationId is already stored is ignored and the stored entry kept;
        /// the list is written back either way.
        /// </summary>
        public void AddConnectedPartner(Partner partnerToAdd)
        {
            var partners = Partners.ToList();
            var existing = partners.FirstOrDefault(o => o.OrganizationId == partnerToAdd.OrganizationId);

            if (existing == null)
            {
                partners.Add(partnerToAdd);
            }

            Partners = partners;
        }

        /// <summary>
        /// Tells us if we need to registrate this device to the server again. This happens when language is changed.
        /// </summary>
        public bool NewRegistrationNeeded
        {
            // Users who are not registered never need to register again. For others, it is needed
            // when the saved language differs from the current UI culture's two-letter code (for
            // example "sv" saved while the phone now uses "en"), or when a device token exists
            // that is not yet registered.
            get
            {
                if (!IsRegistered)
                {
                    return false;
                }

                bool languageChanged = UserLanguage != CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                bool differentDeviceToken = DeviceToken.HasValue() && !DeviceTokenRegistered;
                return languageChanged || differentDeviceToken;
            }
        }

        public Organization GetOrganization(Guid organizationId)
        {
            return Organizations.FirstOrDefault(n => n.Id == organizationId);
        }

        public Partner GetPartner(Guid organizationId)
        {
            return Partners.FirstOrDefault(n => n.OrganizationId == organizationId);
        }

        /// <summary>
        /// Removes the organization and partner lists and resets the profile values. DeviceToken,
        /// DeviceId and the daily identification counter are left in place.
        /// </summary>
        public async Task Clear()
        {
            Preferences.Remove(nameof(Organizations));
            Preferences.Remove(nameof(Partners));
            PhoneNumber = null;
            UserId = null;
            await SetBasicToken(null);
            ConsentAccepted = false;
            PhoneNumberIsVerified = false;
            DeviceTokenRegistered = false;
            UserLanguage = string.Empty;
            JustRegisteredPrivate = false;
            JustRegisteredToOrganization = false;
        }
    }
}
