/*
 * Sets up the Xamarin.Forms application and routes incoming pushes into the current session. The
 * constructor makes sure a device id exists, applies a light or dark resource theme, and wraps
 * ReadyToUsePage in a NavigationPage whose stack is handed to the navigation service. It then
 * subscribes to push messages and handles each one on the main thread. Lifecycle overrides keep
 * IsInForeground current and log each change; on resume they revalidate authentication before
 * broadcasting AppResumedMessage.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.UserContext;
using RensaNor.App.Styles;
using RensaNor.App.UI.ReadyToUse;
using RensaNor.App.UI.Session.Incoming;
using RensaNor.App.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RensaNor.App
{
    public partial class App : Xamarin.Forms.Application
    {
        public static object ParentWindow { get; set; }

        /// <summary>
        /// OnStart and OnResume set this to true, and OnSleep sets it to false.
        /// </summary>
        public static bool IsInForeground { get; private set; }

        public App()
        {
            InitializeComponent();

            SetupDeviceId();

            SetTheme(Current.RequestedTheme);

            var navigationPage = new NavigationPage(new ReadyToUsePage());

            // The navigation service must hold this stack before any PushAsync, including the ones
            // made when pushes are handled.
            Startup.ServiceProvider.GetService<INavigationService>().Init(navigationPage.Navigation);

            MainPage = navigationPage;

            RequestedThemeChanged += App_RequestedThemeChanged;

            // The platform's push service hands each push over as PushRecieved with its data.
            MessagingCenter.Subscribe<PushRecieved, PushData>(this, nameof(PushRecieved), (sender, pushData) =>
                Device.BeginInvokeOnMainThread(async () => await HandlePush(pushData)));
        }

        private async Task HandlePush(PushData pushData)
        {
            var sessionContext = Startup.ServiceProvider.GetService<ISessionContext>();
            var navigationService = Startup.ServiceProvider.GetService<INavigationService>();

            // An identification push is checked before any code comparison, because it starts a
            // new session instead of updating the current one.
            if (pushData.Type == PushType.Identification)
            {
                if (navigationService.AllowIncomingSession())
                {
                    // IncomingSessionPage loads the counterpart by this code.
                    sessionContext.Clear(pushData.Code);
                    await navigationService.PushAsync(new IncomingSessionPage());
                }
            }
            else if (pushData.Code == sessionContext.Code && pushData.Type == PushType.IdentificationOpened)
            {
                sessionContext.Counterpart.HasSeenIdentification = true;
                MessagingCenter.Send(new IdentificationOpenedMessage(), nameof(IdentificationOpenedMessage));
            }
            else if (pushData.Code == sessionContext.Code && pushData.Type == PushType.IdentificationReply)
            {
                sessionContext.Counterpart.SetFromPushData(pushData);
                MessagingCenter.Send(new IdentificationRepliedMessage(), nameof(IdentificationRepliedMessage));
            }
        }

        private void App_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            SetTheme(e.RequestedTheme);
        }

        /// <summary>
        /// Every theme other than Dark, including Unspecified, gets LightTheme, and the whole
        /// resource dictionary is replaced.
        /// </summary>
        private void SetTheme(OSAppTheme requestedTheme)
        {
            if (requestedTheme == OSAppTheme.Dark)
            {
                Current.Resources = new DarkTheme();
            }
            else
            {
                Current.Resources = new LightTheme();
            }
        }

        protected override void OnStart()
        {
            IsInForeground = true;

            Startup.ServiceProvider.GetService<ILogger<App>>().LogCustomInfo("APP_STARTED");
        }

        protected override void OnSleep()
        {
            IsInForeground = false;

            Startup.ServiceProvider.GetService<ILogger<App>>().LogCustomInfo("APP_SLEEP");
        }

        protected override async void OnResume()
        {
            IsInForeground = true;

            Startup.ServiceProvider.GetService<ILogger<App>>().LogCustomInfo("APP_RESUME");

            // Validate token
            IPersonalAuthService personalAuthService = Startup.ServiceProvider.GetService<IPersonalAuthService>();
            // GetService returns null when the service is not registered, so validation is skipped
            // in that case.
            if (personalAuthService != null)
            {
                await personalAuthService.Validate();
            }

            // Dispatch resumed
            await Task.Delay(200);
            MessagingCenter.Instance.Send(new AppResumedMessage(), "AppResumedMessage");
        }

        private void SetupDeviceId()
        {
            IUserContext userContext = Startup.ServiceProvider.GetService<IUserContext>();
            // A new Guid is assigned only when no id is set, so an existing id is never replaced.
            if (!userContext.DeviceId.HasValue)
            {
                userContext.DeviceId = Guid.NewGuid();
            }
        }
    }
}
