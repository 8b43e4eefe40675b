/*
 * Backs a confirmation popup that removes the user's registration, offering cancel and unregister
 * commands and a busy flag to bind to. Unregistering builds a basic-auth header from the stored
 * token and asks the Brarotix user API to unregister. It then clears the local user context and
 * personal auth state whatever the server returned. Finally it closes the popup, returns to the
 * ready-to-use page and pushes a new registration page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.DataModels;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Register;
using Xamarin.Forms;

namespace RensaNor.App.UI.Settings.Unregister
{
    /// <summary>
    /// Transient lifetime means each resolve builds a new instance with its own IsBusy state.
    /// </summary>
    [Service(typeof(UnregisterPopupModel), ServiceLifetime.Transient)]
    public class UnregisterPopupModel
    {
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly IUserContext _userContext;
        private readonly IPersonalAuthService _personalAuthService;
        private readonly INavigationService _navigationService;
        private readonly ILogger<UnregisterPopupModel> _logger;

        public ICommand CancelCommand { get; set; }
        public ICommand UnregisterCommand { get; set; }

        public Observable<bool> IsBusy { get; set; } = new Observable<bool>();
        public Observable<bool> IsExpanded { get; set; } = new Observable<bool>();

        public UnregisterPopupModel(
            IBrarotixApiClient brarotixApiClient,
            IUserContext userContext,
            IPersonalAuthService personalAuthService,
            INavigationService navigationService,
            ILogger<UnregisterPopupModel> logger)
        {
            // Cancel only closes the popup and leaves the stored session untouched.
            CancelCommand = new Command(async () => await _navigationService.PopRgPopupAsync());
            UnregisterCommand = new Command(async () => await Unregister());

            _brarotixApiClient = brarotixApiClient;
            _userContext = userContext;
            _personalAuthService = personalAuthService;
            _navigationService = navigationService;
            _logger = logger;
        }

        private async Task Unregister()
        {
            try
            {
                IsBusy.Value = true;
                var token = AuthHeaderData.ForBasicAuth(await _userContext.GetBasicToken());
                await _brarotixApiClient.User.Unregister(token);
            }
            catch (Exception exception)
            {
                // The failure is logged and swallowed, so local sign-out and navigation still go
                // ahead.
                _logger.LogError(exception, "Failed to unregister user");
            }
            finally
            {
                // Runs whether or not the server call succeeded, so the device ends up signed out
                // locally either way.
                await _userContext.Clear();
                _personalAuthService.Clear();
                IsBusy.Value = false;
            }

            // The popup is closed first, then the stack is unwound to the ready-to-use page, and
            // the registration page is pushed on top.
            await _navigationService.PopRgPopupAsync();
            await _navigationService.PopToReadyToUse();
            await _navigationService.PushAsync(new RegisterPage(true));
        }

        private string GetIdiomName()
        {
            // Any idiom other than Phone, such as Desktop, gets the tablet text.
            return Device.Idiom == TargetIdiom.Phone
                ? AppResources.Phone
                : AppResources.Tablet;
        }

        /// <summary>
        /// The resource string gets the phone number as argument 0 and the idiom name as argument
        /// 1.
        /// </summary>
        public string MoreInfo
            => string.Format(AppResources.UnregisterMoreInfo, _userContext.PhoneNumber, GetIdiomName());
    }
}
