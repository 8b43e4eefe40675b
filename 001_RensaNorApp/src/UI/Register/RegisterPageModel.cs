/*
 * Drives the registration screen, which offers a personal path keyed by a phone number and an
 * organization path keyed by an organization identifier. Each input's setter re-evaluates its
 * register command, so that command is enabled only while the input passes its check. The personal
 * path stores the cleaned number in the user context. It then opens phone verification, or a
 * consent popup if consent is not yet accepted. The organization path fetches the organization's
 * auth configuration, signs in through Azure AD, registers the user with the Brarotix API, and
 * records the organization and any partner in the user context before navigating on.
 */
using System;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Register.Personal.Consent;
using RensaNor.App.UI.Register.Personal.Consent.VerifyPhone;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.UI.Register
{
    /// <summary>
    /// Transient, so each resolution gets a new instance with empty inputs and its own commands.
    /// </summary>
    [Service(typeof(RegisterPageModel), ServiceLifetime.Transient)]
    public class RegisterPageModel : ViewModelBase
    {
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly IOrganizationAuthService _organizationAuthService;
        private readonly ILogger<RegisterPageModel> _logger;

        /********* PROPERTIES ********/
        public IUserContext UserContext { get; }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                // The null-conditional covers a set made before SetupCommandHandlers has created
                // the command; afterwards it refreshes the button's enabled state.
                RegisterPersonalCommand?.ChangeCanExecute();
            }
        }

        private string _organizationIdentifier;
        public string OrganizationIdentifier
        {
            get => _organizationIdentifier;
            set
            {
                _organizationIdentifier = value;
                RegisterOrganizationCommand?.ChangeCanExecute();
            }
        }

        public Command RegisterPersonalCommand { get; set; }
        public Command RegisterInterestCommand { get; set; }
        public Command RegisterOrganizationCommand { get; set; }
        public Command OrganizationCodeInfoCommand { get; set; }

        public Observable<bool> ShowPersonalView { get; set; } = new Observable<bool>(true);
        public Observable<bool> IsPersonalMode { get; set; } = new Observable<bool>(true);

        /********* CONSTRUCTORS ********/
        public RegisterPageModel(IUserContext userContext, INavigationService navigationService, IBrarotixApiClient brarotixApiClient,
            IOrganizationAuthService organizationAuthService, ILogger<RegisterPageModel> logger) : base(navigationService)
        {
            UserContext = userContext;
            _brarotixApiClient = brarotixApiClient;
            _organizationAuthService = organizationAuthService;
            _logger = logger;

            // Registered users get a back button and unregistered users an info button, so exactly
            // one of the two is shown.
            ShowBackButton.Value = UserContext.IsRegistered;
            ShowInfoButton.Value = !UserContext.IsRegistered;
        }

        /********* COMMANDS ********/
        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();

            // The can-execute check runs IsSwedishMobilePhoneNumber on the raw input and reruns on
            // every PhoneNumber set.
            RegisterPersonalCommand = new Command(async _ => await RegisterPersonal(),
                _ => PhoneNumber.IsSwedishMobilePhoneNumber());
            RegisterInterestCommand = new Command(async () => await Browser.OpenAsync(Constants.BrarotixWebUrl + "/organisation/"));
            // Enabled only while OrganizationIdentifier HasValue, which the setter re-evaluates on
            // each change.
            RegisterOrganizationCommand = new Command(async () => await RegisterOrganization(), () => OrganizationIdentifier.HasValue());
            OrganizationCodeInfoCommand =
                new Command(async () => await CurrentPage.DisplayAlert(string.Empty, AppResources.OrganizationCodeTooltip));

        }

        /********* PRIVATE METHODS ********/
        private async Task RegisterPersonal()
        {
            // The cleaned number is stored before branching, so the verification page and the
            // consent path both see the same value.
            UserContext.PhoneNumber = PhoneNumber.CleanPhoneNumber();
            // Once consent is accepted, the popup is skipped and the user goes straight to phone
            // verification.
            if (UserContext.ConsentAccepted)
            {
                await VerifyPhoneNumber();
            }
            else
            {
                var popup = new ConsentPopup();
                await _navigationService.ShowRgPopupAsync(popup);
            }
        }

        private async Task VerifyPhoneNumber()
        {
            var verifyPhonePage = new VerifyPhonePage();
            await _navigationService.PushAsync(verifyPhonePage);
        }

        private async Task RegisterOrganization()
        {
            try
            {
                IsBusy.Value = true;

                // A null configuration means the identifier matched no organization. Only the
                // Azure AD scheme is handled, and any other configuration gets an
                // unknown-authentication-type alert.
                var authSettings = await _brarotixApiClient.Organization.GetConfiguration(OrganizationIdentifier);
                if (authSettings == null)
                {
                    await CurrentPage.DisplayAlert(AppResources.NoResult, AppResources.OrganizationNotFound, AppResources.Close);
                }
                else if (authSettings.AuthenticationSchemes.AzureAd != null)
                {
                    await AuthenticateWithAzureAd(authSettings);
                }
                else
                {
                    await CurrentPage.DisplayErrorAlert(AppResources.ErrorUnknownAuthenticationType);
                }
            }
            catch (Exception ex)
            {
                // This mainly catches configuration request failures. AuthenticateWithAzureAd
                // handles its own sign-in errors, but its already-connected check sits outside its
                // try and lands here.
                _logger.LogError(ex, "Failed to init organization authentication");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                // The finally clears the busy flag on every outcome, including the early alerts.
                IsBusy.Value = false;
            }
        }

        private async Task AuthenticateWithAzureAd(ApiClients.Brarotix.Organization.Features.GetConfiguration.Output.AuthSettings authSettings)
        {
            // The organization id is passed together with the partner's organization id, or null
            // when there is no partner. A true result ends the flow with an already-registered
            // alert, and sign-in never starts.
            if (UserContext.IsConnectedToOrganization(
                authSettings.OrganizationId,
                authSettings.AuthenticationSchemes.AzureAd.Partner?.OrganizationId))
            {
                await CurrentPage.DisplayAlert(AppResources.AlreadyRegistered, AppResources.OrganizationAlreadyRegistered, AppResources.Close);
            }
            else
            {
                try
                {
                    // The busy flag is raised again because this method can run its own sign-in
                    // flow; its finally clears it before the caller's finally does.
                    IsBusy.Value = true;

                    var signInResult = await _organizationAuthService.SignInAsync(authSettings.AuthenticationSchemes.AzureAd.ClientId,
                        authSettings.AuthenticationSchemes.AzureAd.TenantId, string.Empty);
                    // Any status other than Success or Failed falls through silently, with no
                    // alert and no state change.
                    if (signInResult.Status == SignInStatus.Success)
                    {
                        // The header is built from the token the auth service holds after sign-in,
                        // so this must follow a successful SignInAsync.
                        var authHeaderData = AuthHeaderData.ForAzureAdAuth(_organizationAuthService.AuthToken);
                        var registerUserResult = await _brarotixApiClient.User.RegisterUser(UserContext.DeviceToken, authHeaderData);
                        // UserLanguage takes the two-letter code of the current UI culture, for
                        // example "sv" for a Swedish UI.
                        UserContext.UserId = registerUserResult.UserId;
                        UserContext.UserLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                        // A basic token is stored only when the server returned a non-empty one;
                        // otherwise any existing token is left as is.
                        if(registerUserResult.Token.HasValue())
                        {
                            await UserContext.SetBasicToken(registerUserResult.Token);
                        }
                        // The device token was sent with the register call, so it is marked
                        // registered only when one actually existed.
                        if (UserContext.DeviceToken.HasValue())
                        {
                            UserContext.DeviceTokenRegistered = true;
                        }

                        // The organization and the just-registered flag are written before
                        // navigation, so the ready-to-use page sees the updated context.
                        CreateOrganization(authSettings, signInResult);
                        UserContext.JustRegisteredToOrganization = true;
                        await _navigationService.PopToReadyToUse();
                    }
                    else if (signInResult.Status == SignInStatus.Failed)
                    {
                        await CurrentPage.DisplayErrorAlert(AppResources.ErrorSignInFailed);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to register organization");
                    await CurrentPage.DisplayErrorAlert();
                }
                finally
                {
                    IsBusy.Value = false;
                }
            }
        }

        private void CreateOrganization(ApiClients.Brarotix.Organization.Features.GetConfiguration.Output.AuthSettings authSettings, SignInResult signInResult)
        {
            // The local record combines the fetched configuration with the username from the
            // sign-in result and keeps the Azure AD client and tenant ids for later sign-ins.
            var organization = new Organization
            {
                Id = authSettings.OrganizationId,
                Name = authSettings.Name,
                UserName = signInResult.Username,
                ImageUrl = authSettings.ImageUrl,
                AuthenticationType = Services.Auth.Organization.AuthenticationType.AzureAd,
                AuthSettingsAzureAd = new Services.Auth.Organization.AzureAd.AuthSettingsAzureAd
                {
                    ClientId = authSettings.AuthenticationSchemes.AzureAd.ClientId,
                    TenantId = authSettings.AuthenticationSchemes.AzureAd.TenantId
                }
            };

            // With a partner, its id is added to the organization's PartnerIds and the partner is
            // registered separately in the user context.
            if (authSettings.AuthenticationSchemes.AzureAd.Partner != null)
            {
                var partner = new Partner
                {
                    OrganizationId = authSettings.AuthenticationSchemes.AzureAd.Partner.OrganizationId,
                    Name = authSettings.AuthenticationSchemes.AzureAd.Partner.Name,
                    ImageUrl = authSettings.AuthenticationSchemes.AzureAd.Partner.ImageUrl,
                    ClintId = authSettings.AuthenticationSchemes.AzureAd.Partner.ClientId
                };
                organization.PartnerIds.Add(partner.OrganizationId);
                UserContext.AddConnectedPartner(partner);
            }

            // The organization is added last, so it already carries any partner id when it enters
            // the context.
            UserContext.AddConnectedOrganization(organization);
        }
    }
}
