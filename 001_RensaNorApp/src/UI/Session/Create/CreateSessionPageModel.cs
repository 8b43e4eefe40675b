/*
 * View model for a page where the user gives a counterpart's phone number, either typed or picked
 * from the device contacts, and then moves on to the send-session page. A typed number enables the
 * create command only when it passes the Swedish mobile check, and creating with a number just
 * stores it in the shared session context. The no-number path instead calls the identification API
 * with an empty number and stores the returned code, identification method and expiry in the
 * session context. It also counts the call toward the daily private identification count. The
 * PhoneNumber setter calls ChangeCanExecute on CreateSessionCommand, so SetupCommandHandlers must
 * have created the commands before the number is set.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.DataModels;
using RensaNor.App.Exceptions;
using RensaNor.App.Extensions;
using RensaNor.App;
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Session.Send;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.UI.Session.Create
{
    /// <summary>
    /// Registered as transient, so each resolution gives a new instance with its own phone number
    /// and commands.
    /// </summary>
    [Service(typeof(CreateSessionPageModel), ServiceLifetime.Transient)]
    public class CreateSessionPageModel : ViewModelBase
    {
        private readonly ISessionContext _sessionContext;
        private readonly ILogger<CreateSessionPageModel> _logger;
        private readonly IOrganizationAuthService _organizationAuthService;
        private readonly IPersonalAuthService _personalAuthService;
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly IUserContext _userContext;

        private string _phoneNumber;
        
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                // Re-runs the can-execute check so the create button turns on or off as the number
                // becomes valid or invalid.
                CreateSessionCommand.ChangeCanExecute();
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }
        
        public Command CreateSessionCommand { get; set; }
        
        public Command CreateSessionWithoutNumberCommand { get; set; }

        public Command SelectContactCommand { get; set; }

        public CreateSessionPageModel(ISessionContext sessionService, ILogger<CreateSessionPageModel> logger,
            IOrganizationAuthService organizationAuthService, IPersonalAuthService personalAuthService, IBrarotixApiClient brarotixApiClient,
            INavigationService navigationService, IUserContext userContext) : base(navigationService)
        {
            _sessionContext = sessionService;
            _logger = logger;
            _organizationAuthService = organizationAuthService;
            _personalAuthService = personalAuthService;
            _brarotixApiClient = brarotixApiClient;
            _userContext = userContext;
        }

        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();
            
            CreateSessionCommand = new Command(async () => await CreateSession(),
                () => PhoneNumber.IsSwedishMobilePhoneNumber());
            SelectContactCommand = new Command(async () => await SelectContact());
            CreateSessionWithoutNumberCommand = new Command(async () => await CreateSessionWithoutNumber());
        }

        private async Task SelectContact()
        {
            try
            {
                var contact = await Contacts.PickContactAsync();
                // No picked contact, or a contact without numbers, leaves PhoneNumber unchanged.
                if (contact == null || contact.Phones.Count == 0)
                {
                    return;
                }

                string phone;
                // A single number is used directly, while several numbers are offered in an action
                // sheet for the user to choose from.
                if (contact.Phones?.Count == 1)
                {
                    phone = contact.Phones.First().PhoneNumber;
                }
                else
                {
                    var phoneNumbers = contact.Phones.Select(n => n.PhoneNumber).ToList();
                    var result = await CurrentPage.DisplayActionSheet(AppResources.SelectPhoneNumber, AppResources.Cancel, null, phoneNumbers.ToArray());
                    // The sheet returns the cancel text when Cancel is tapped and null when it is
                    // dismissed, and both leave the number unchanged.
                    if (result == AppResources.Cancel || result == null)
                    {
                        return;
                    }

                    phone = result;
                }

                // Assigned through the property so the create command re-checks validity and the
                // view updates.
                PhoneNumber = phone.CleanPhoneNumber();
            }
            catch (PermissionException)
            {
                // A missing contacts permission leads to an offer to open the app's settings page.
                await ShowDialogToOpenSettings(AppResources.SettingsMessageContacts);
            }
            catch (TaskCanceledException)
            {
                // safe to ignore
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to select contact");
                await CurrentPage.DisplayErrorAlert();
            }
        }
        
        private async Task ShowDialogToOpenSettings(string message)
        {
            // DisplayAlert returns true only when the accept button, here Settings, is chosen.
            if (await CurrentPage.DisplayAlert(AppResources.PermissionMissing, message, AppResources.Settings, AppResources.Cancel))
            {
                AppInfo.ShowSettingsUI();
            }
        }

        private async Task CreateSession()
        {
            // Spaces are stripped only in the stored value, and the displayed PhoneNumber keeps
            // them.
            _sessionContext.Counterpart.PhoneNumber = PhoneNumber.RemoveWhiteSpaces();
            await _navigationService.PushAsync(new SendSessionPage());
        }

        private AuthHeaderData GetAuthHeaderData()
        {
            // Organization users send their Azure AD token, while other users send the header data
            // held by the personal auth service.
            return _sessionContext.Me.IsOrganization ? AuthHeaderData.ForAzureAdAuth(_organizationAuthService.AuthToken) : _personalAuthService.AuthHeaderData;
        }

        private async Task CreateSessionWithoutNumber()
        {
            try
            {
                IsBusy.Value = true;
                
                // Clears any number left from an earlier session so the counterpart has none.
                _sessionContext.Counterpart.PhoneNumber = string.Empty;
                var authHeader = GetAuthHeaderData();
                var response = await _brarotixApiClient.Identification.Send(String.Empty, null, authHeader, _sessionContext.Me.PartnerOrganizationId);
                _sessionContext.Code = response.Code;
                // The identification method recorded matches the auth used in the header built
                // above.
                _sessionContext.Me.SetAsIdentified(_sessionContext.Me.IsOrganization ? AuthMethod.AzureAd : _personalAuthService.PersonalAuthMethod);
                _sessionContext.IsManualCode = true;
                
                // The expiry comes from the response's ExpiresIn, so it follows the server's
                // value.
                _sessionContext.SetExpiresAt(response.ExpiresIn);
                _userContext.IncreaseDailyPrivateIdentificationCount();
                await _navigationService.PushAsync(new SendSessionPage());
            }
            catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.Unauthorized && _sessionContext.Me.IsOrganization && _organizationAuthService.LoginExpired)
            {
                // A 401 for an organization user whose login has expired gets a token-expired
                // message and a return to the ready-to-use page, instead of the generic error
                // alert.
                await CurrentPage.DisplayAlert(AppResources.TokenExpiredMessage);
                await _navigationService.PopToReadyToUse();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to create session without number");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                // Busy is cleared on success, on either caught failure and after navigation.
                IsBusy.Value = false;
            }
        }
    }
}
