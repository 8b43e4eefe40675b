/*
 * View model for a settings page, registered as transient, so each resolution creates a new
 * instance. The constructor stores the user context and shows a close button instead of a back
 * button. SetupCommandHandlers binds four commands that push a page, show a popup or open the
 * browser, and it sets SettingsCommand to pop this page. Each time the view appears, the connect
 * label is refreshed.
 */
using System;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RensaNor.App.UI.Settings
{
    [Service(typeof(SettingsPageModel), ServiceLifetime.Transient)]
    public class SettingsPageModel : ViewModelBase
    {
        /// <summary>
        /// Computed on each read and never stored, so a bound label updates only when a change is
        /// raised for this name, as ViewIsAppearing does.
        /// </summary>
        public string ConnectToOrganizationText =>
            UserContext.IsConnectedToAnyOrganization
                ? AppResources.ConnectToMore
                : AppResources.ConnectToOrganization;

        public string VersionString =>
            $"{AppResources.Version}: " + VersionTracking.CurrentVersion + "." + VersionTracking.CurrentBuild;

        public Color InfoButtonBackgroundColor =>
            IsLightTheme
                ? Color.FromHex("#006E7A")
                : Color.FromHex("262626");

        public Command ConnectToOrganizationCommand { get; set; }

        public Command RegisterMobileNumberCommand { get; set; }

        public Command UnregisterCommand { get; set; }

        public Command ContactUsCommand { get; set; }

        public IUserContext UserContext { get; }

        public SettingsPageModel(INavigationService navigationService, IUserContext userContext) : base(
            navigationService)
        {
            UserContext = userContext;

            ShowCloseButton.Value = true;
            ShowBackButton.Value = false;
        }

        protected override void SetupCommandHandlers()
        {
            // The base runs first, so the SettingsCommand assigned below is the one the page
            // keeps.
            base.SetupCommandHandlers();
            ConnectToOrganizationCommand = new Command(async () => await ConnectToOrganization());
            RegisterMobileNumberCommand = new Command(async () => await RegisterMobileNumber());
            UnregisterCommand = new Command(async () => await Unregister());
            ContactUsCommand = new Command(async () => await Browser.OpenAsync(Constants.BrarotixWebUrl));
            SettingsCommand = new Command(async () => await _navigationService.PopAsync(false));
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The user's organization state can change while other pages are shown, so the label
            // is recomputed whenever the view returns.
            OnPropertyChanged(nameof(ConnectToOrganizationText));
        }

        private async Task Unregister() =>
            await _navigationService.ShowRgPopupAsync(new global::RensaNor.App.UI.Settings.Unregister.UnregisterPopup());

        /// <summary>
        /// The same page serves both flows: false here for connecting to an organization, true
        /// below for registering a mobile number.
        /// </summary>
        private async Task ConnectToOrganization() =>
            await _navigationService.PushAsync(new Register.RegisterPage(false));

        private async Task RegisterMobileNumber() =>
            await _navigationService.PushAsync(new Register.RegisterPage(true));
    }
}
