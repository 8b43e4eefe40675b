/*
 * Backs the start page shown once the app is set up. It refreshes its bindings and checks the
 * server for a waiting identification each time it appears. On the first appearance it reads the
 * private-to-private toggle, clears leftover user data on a fresh install, and sends unregistered
 * users to the welcome page. When notifications are off it also polls every five seconds. The
 * commands start a new identification through either personal authentication or organization
 * sign-in, open events, or enter a code. Personal authentication reports its result later through
 * an event that each flow subscribes to and then removes in its handler. `IsBusy` and two running
 * flags coordinate the timer, the event handlers and the session checks.
 */
using System;
using System.Globalization;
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
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.Toggles;
using RensaNor.App.UI.Events;
using RensaNor.App.UI.ReadyToUse.EnterCode;
using RensaNor.App.UI.Register;
using RensaNor.App.UI.Session.Create;
using RensaNor.App.UI.Session.Incoming;
using RensaNor.App.UI.Views.Popups.SelectAuth;
using RensaNor.App.UI.Welcome;
using RensaNor.App.Utils;
using RensaNor.App.Services.UserContext;
using Xamarin.Essentials;
using Xamarin.Forms;
using IPermissionHelper = RensaNor.App.Utils.IPermissionHelper;

namespace RensaNor.App.UI.ReadyToUse
{
    /// <summary>
    /// Registered as transient, so each resolution creates a fresh instance with its own flags and
    /// event subscriptions.
    /// </summary>
    [Service(typeof(ReadyToUsePageModel), ServiceLifetime.Transient)]
    public class ReadyToUsePageModel : ViewModelBase
    {
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly Microsoft.Extensions.Logging.ILogger<ReadyToUsePageModel> _logger;
        private readonly ISessionContext _sessionContext;
        private readonly ITogglesService _togglesService;
        private readonly IOrganizationAuthService _organizationAuthService;
        
        /// <summary>
        /// Starts as true and is replaced by the toggle value on the first appearance.
        /// </summary>
        public Observable<bool> PrivateIdentificationEnabled { get; set; } = new Observable<bool>(true);
        /// <summary>
        /// Overwritten with the server's unread history count after every successful session check.
        /// </summary>
        public Observable<int> UnreadIdentifications { get; private set; } = new Observable<int>();
        /// <summary>
        /// Prevents a second poll timer from starting; it is cleared only when the timer callback
        /// stops itself by returning false.
        /// </summary>
        private bool _updateTimerIsRunning;
        private bool _sessionCheckIsRunning;

        public Command EventsCommand { get; set; }
        public Command UpdateCommand { get; set; }
        public Command ShowSettingsCommand { get; set; }
        public Command SpecifyCodeCommand { get; set; }
        public Command CreateIdentificationCommand { get; set; }

        /// <summary>
        /// Computed on read with no change notification of its own, so the view only sees new
        /// values when `HandleViewAppeared` raises `OnPropertyChanged` for it.
        /// </summary>
        public bool IsRegisteredPrivateAndToOrganization => UserContext.IsRegisteredPrivate && UserContext.IsConnectedToAnyOrganization;

        public string LastConnectedOrganizationName => UserContext.Organizations.LastOrDefault()?.Name;
        /// <summary>
        /// When there are no organizations, the name is null and concatenating null adds nothing,
        /// so only the `ConnectedTo` text remains.
        /// </summary>
        public string JustRegisteredToOrganizationMessage => AppResources.ConnectedTo + UserContext.Organizations.LastOrDefault()?.Name;

        public ImageSource EventsImageSource
        {
            get
            {
                // Picks an application resource by the current personal auth method; the `as` cast
                // yields null if the resource is not an ImageSource.
                if (PersonalAuthService.PersonalAuthMethod == AuthMethod.Freja)
                {
                    return Xamarin.Forms.Application.Current.Resources["Freja"] as ImageSource;
                }

                if (PersonalAuthService.PersonalAuthMethod == AuthMethod.BankId)
                {
                    return Xamarin.Forms.Application.Current.Resources["BankId"] as ImageSource;
                }

                // Any other auth method, including `Undefined`, shows no image.
                return null;
            }
        }

        public IUserContext UserContext { get; }

        public IPersonalAuthService PersonalAuthService { get; }

        public ReadyToUsePageModel(IUserContext userContext, IBrarotixApiClient brarotixApiClient, Microsoft.Extensions.Logging.ILogger<ReadyToUsePageModel> logger, IPersonalAuthService personalAuthService, ISessionContext sessionContext, ITogglesService togglesService, IOrganizationAuthService organizationAuthService, INavigationService navigationService) : base(navigationService)
        {
            UserContext = userContext;
            _brarotixApiClient = brarotixApiClient;
            _logger = logger;
            PersonalAuthService = personalAuthService;
            _sessionContext = sessionContext;
            _togglesService = togglesService;
            _organizationAuthService = organizationAuthService;
            ShowBackButton.Value = false;
            ShowSettingsButton.Value = true;
            
            // Both auth services report the start of a sign-in, so the page turns busy before
            // either flow hands over to its external step.
            _organizationAuthService.SignInStarting += SignInStarting;
            PersonalAuthService.SignInStarting += SignInStarting;
        }

        /// <summary>
        /// Only sets busy; the `finally` blocks of the create, events and completion methods clear
        /// it again.
        /// </summary>
        private void SignInStarting(object sender, EventArgs e)
        {
            IsBusy.Value = true;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            await HandleViewAppeared();
        }

        private async Task HandleViewAppeared()
        {
            // These properties read state that other pages or services may have changed while this
            // page was hidden, so every appearance raises them again to refresh the bindings.
            OnPropertyChanged(nameof(IsRegisteredPrivateAndToOrganization));
            OnPropertyChanged(nameof(LastConnectedOrganizationName));
            OnPropertyChanged(nameof(UserContext));
            OnPropertyChanged(nameof(PersonalAuthService));
            OnPropertyChanged(nameof(IsNotificationsEnabled));
            OnPropertyChanged(nameof(EventsImageSource));
            OnPropertyChanged(nameof(JustRegisteredToOrganizationMessage));

            if (IsFirstAppear)
            {
                PrivateIdentificationEnabled.Value = await _togglesService.IsToggleEnabled("usePrivateToPrivate");

                // A fresh install with no registration clears any user data that was carried over
                // before anything else reads it.
                if (VersionTracking.IsFirstLaunchEver && !UserContext.IsRegistered)
                {
                    await UserContext.Clear();
                    _logger.LogCustomInfo("FIRST_LAUNCH_EVER");
                }
                
                await Task.Delay(300);

                // Returning here skips the user update and the session check until the user is
                // registered.
                if (!UserContext.IsRegistered)
                {
                    await ShowWelcomePage();
                    return;
                }
            }

            // Re-sends the device registration when the user context asks for it, on every
            // appearance rather than only the first.
            if (UserContext.NewRegistrationNeeded)
            {
                await UpdateUser();
            }

            await InitSessionCheck();
        }

        private async Task InitSessionCheck()
        {
            // A session code already in the session context means an incoming session was found,
            // so no new check or timer is started.
            if (!UserContext.IsRegistered || _sessionContext.Code.HasValue())
            {
                return;
            }
            
            // One check runs right away; the timer below only adds repeated checks.
            await CheckForExistingSession();

            // Polling happens only while notifications are off, and never with two timers at once.
            if (IsNotificationsEnabled || _updateTimerIsRunning)
            {
                return;
            }

            _updateTimerIsRunning = true;
            _logger.LogCustomInfo("STARTING_POLL_TIMER");
            // `Device.StartTimer` calls the callback every 5 seconds for as long as it returns
            // true.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                // Notifications can be turned on in system settings while the page is open, so the
                // binding is refreshed on each tick.
                OnPropertyChanged(nameof(IsNotificationsEnabled));
                
                // The timer keeps going only while this page is on top of navigation, the app is
                // in the foreground and notifications are still off. Otherwise the flag is cleared
                // and false stops the timer, so a later appearance can start a new one.
                if (CurrentPage == _navigationService.CurrentPage && App.IsInForeground && !IsNotificationsEnabled)
                {
                    // Ticks are skipped while busy, during a sign-in or a navigation, and a check
                    // still running is not started again. The timer itself keeps going.
                    if (!IsBusy)
                    {
                        // The check touches bindings and navigation, so it is dispatched to the
                        // main thread rather than run in the timer callback.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CheckForExistingSession();
                        });
                    }

                    return true;
                }

                _updateTimerIsRunning = false;
                return false;
            });
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            
            // When a push token arrives, the device registration is re-sent if one is needed.
            MessagingCenter.Subscribe<PushTokenRetrievedMessage>(this, nameof(PushTokenRetrievedMessage), async message =>
            {
                await PushTokenRetrieved();
            });

            MessagingCenter.Subscribe<AppResumedMessage>(this, nameof(AppResumedMessage), async message =>
            {
                await HandleAppResumed();
            });
        }
        
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            
            MessagingCenter.Unsubscribe<PushTokenRetrievedMessage>(this, nameof(PushTokenRetrievedMessage));
            MessagingCenter.Unsubscribe<AppResumedMessage>(this, nameof(AppResumedMessage));
        }

        /// <summary>
        /// On iOS, resuming the app reruns the whole appearance logic, including the session check
        /// and the timer setup; other platforms do nothing here.
        /// </summary>
        private async Task HandleAppResumed()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                await HandleViewAppeared();
            }
        }

        private async Task PushTokenRetrieved()
        {
            if (UserContext.NewRegistrationNeeded)
            {
                await UpdateUser();
            }
        }

        public bool IsNotificationsEnabled => DependencyService.Get<IPermissionHelper>().IsNotificationsEnabled();

        /// <summary>
        /// Clears the just-registered flags when the page is left, so the registration messages
        /// bound to them appear only on the first visit after registering.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            
            UserContext.JustRegisteredPrivate = false;
            UserContext.JustRegisteredToOrganization = false;
            OnPropertyChanged(nameof(UserContext));
        }
        
        private async Task CheckForExistingSession()
        {
            // A check still waiting for the server is not started again, so a slow answer cannot
            // open the incoming page twice.
            if (_sessionCheckIsRunning)
            {
                return;
            }

            _sessionCheckIsRunning = true;
            try
            {
                // Each check builds a fresh basic-auth header from the token stored in the user
                // context.
                var header = AuthHeaderData.ForBasicAuth(await UserContext.GetBasicToken());
                var response = await _brarotixApiClient.Identification.Get(header);
                
                // When the server returns an identification, its counterpart, code and expiry are
                // copied into the session context before the incoming page is pushed. The code
                // stored here also makes later `InitSessionCheck` calls return early.
                if (response.Identification != null)
                {
                    IsBusy.Value = true;
                    
                    _sessionContext.Counterpart.SetFromIdentification(response.Identification, true);
                    _sessionContext.Code = response.Identification.Code;
                    _sessionContext.SetExpiresAt(response.Identification.ExpiresIn);

                    await _navigationService.PushAsync(new IncomingSessionPage());
                }
                
                // Updated whether or not an identification was returned.
                UnreadIdentifications.Value = response.UnreadIdentificationHistoryCount;
            }
            catch (HttpResponseException inner) when (inner.StatusCode == HttpStatusCode.Gone)
            {
                await CurrentPage.DisplayAlert(AppResources.RegistrationGoneTitle, AppResources.RegistrationGoneMessage);
                await Unregister();
            }
            catch (Exception err)
            {
                // Other failures are only logged; the alert is shown only in dev or QA builds, so
                // polling errors stay silent for users.
                _logger.LogError(err, "CheckForExistingSession failed");

                if (IsDevOrQa)
                {
                    await CurrentPage.DisplayErrorAlert();
                }
            }
            finally
            {
                // Runs on every path, after the navigation push too, so neither busy nor the
                // running flag can stay set.
                IsBusy.Value = false;
                _sessionCheckIsRunning = false;
            }
        }

        private async Task Unregister()
        {
            // Clears the stored user and the personal auth state before the register page is
            // shown.
            await UserContext.Clear();
            PersonalAuthService.Clear();
            await _navigationService.PushAsync(new RegisterPage(true));
        }

        private async Task UpdateUser()
        {
            try
            {
                IsBusy.Value = true;
                
                var header = AuthHeaderData.ForBasicAuth(await UserContext.GetBasicToken());
                // Sends the current device token to the server, then records the current UI
                // language code, for example "sv" for Swedish.
                await _brarotixApiClient.User.RegisterUser(UserContext.DeviceToken, header);
                UserContext.UserLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                // The token is marked as registered only if one actually exists; an empty token
                // leaves the flag as it was.
                if (UserContext.DeviceToken.HasValue())
                {
                    UserContext.DeviceTokenRegistered = true;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to Update user");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }

        private async Task ShowWelcomePage()
        {
            await _navigationService.PushAsync(new WelcomePage());
        }

        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();
            
            EventsCommand = new Command(async () => await OpenEventsPage());
            UpdateCommand = new Command(async () => await CheckForExistingSession());
            // Opens the system settings page for this app.
            ShowSettingsCommand = new Command(() => AppInfo.ShowSettingsUI());
            SpecifyCodeCommand = new Command(async () => await SpecifyCode());
            CreateIdentificationCommand = new Command(async () => await CreateIdentification());
        }

        private async Task CreateIdentification()
        {
            // Without notifications, the user is offered the settings page. Choosing it ends the
            // flow there; declining continues without notifications.
            if (!IsNotificationsEnabled)
            {
                if (await CurrentPage.DisplayAlert(AppResources.NotificationsNeededTitle, AppResources.NotificationsNeededMessage, AppResources.ShowSettings, AppResources.NoThanks))
                {
                    AppInfo.ShowSettingsUI();
                    return;
                }
            }

            try
            {
                // Resets the session context before a new session is built, so no state from an
                // earlier session carries over.
                _sessionContext.Clear("");

                // Private options appear in the popup only when the toggle is on and the user has
                // a private registration.
                var includePrivateOptions = (await _togglesService.IsToggleEnabled("usePrivateToPrivate") && UserContext.IsRegisteredPrivate);
                var selection = await _navigationService.ShowPopupAsync<SelectAuthenticationResult>(new SelectAuthPopup(true, includePrivateOptions));
                
                // A dismissed popup, or one with no auth method chosen, ends the flow with nothing
                // logged.
                if (selection == null || selection.AuthenticationMethod == AuthMethod.Undefined)
                {
                    return;
                }

                if (selection.IsPersonal)
                {
                    if (UserContext.DailyPrivateIdentificationCountReached)
                    {
                        await CurrentPage.DisplayAlert(AppResources.DailyPrivateIdentificationCountReached);
                        return;
                    }

                    // The chosen method is stored before `Authenticate` is called, and
                    // `PersonalAuthenticationCompleted` reads it back later.
                    PersonalAuthService.PersonalAuthMethod = selection.AuthenticationMethod;

                    // A true result means authentication has started and its outcome will arrive
                    // through `AuthenticationCompleted`, so the handler is subscribed only then.
                    if (await PersonalAuthService.Authenticate(AuthMethod.Undefined))
                    {
                        PersonalAuthService.AuthenticationCompleted += PersonalAuthenticationCompleted;
                    }
                }
                else
                {
                    // Only Success and Failed are handled; any other status returns to the page
                    // with no message.
                    var signInResult = await _organizationAuthService.SignInAsync(selection.SelectedOrganization);

                    if (signInResult.Status == SignInStatus.Success)
                    {
                        _sessionContext.Me.SetFromSignInResult(signInResult);
                        _sessionContext.Me.SetAsIdentified(AuthMethod.AzureAd);
                        _sessionContext.Me.IsSessionCreator = true;

                        await _navigationService.PushAsync(new CreateSessionPage());
                    }
                    else if (signInResult.Status == SignInStatus.Failed)
                    {
                        await CurrentPage.DisplayErrorAlert(AppResources.ErrorSignInFailed);
                    }
                }
                
                // Logged after either branch, whatever its outcome, unless an earlier return ended
                // the flow.
                _logger.LogCustomInfo("IdentificationCreated", selection.IsPersonal ? "Private" : "Organization");
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Failed to create session with organization authentication");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                // Clears the busy state set by the `SignInStarting` event, on the personal path
                // too, whose result arrives later.
                IsBusy.Value = false;
            }
        }

        /// <summary>
        /// Because it is an async void event handler, every failure is caught here and shown as an
        /// alert.
        /// </summary>
        private async void PersonalAuthenticationCompleted(object sender, PersonalAuthResult e)
        {
            try
            {
                // Removing the subscription first means each `Authenticate` call is handled once,
                // and this handler cannot fire again during a later events flow.
                PersonalAuthService.AuthenticationCompleted -= PersonalAuthenticationCompleted;

                if (e.IsValidated)
                {
                    // A validated result seeds "me" with the returned name and the stored auth
                    // method before the session is created.
                    _sessionContext.Me.Init(e.Name, true);
                    _sessionContext.Me.SetAsIdentified(PersonalAuthService.PersonalAuthMethod);
                    await _navigationService.PushAsync(new CreateSessionPage());
                }
                else
                {
                    // A cancellation by the user is silent; any other failed validation shows the
                    // verification error.
                    if (!e.UserCanceled)
                    {
                        await CurrentPage.DisplayErrorAlert(AppResources.ErrorIdVerificationFailed);
                    }
                }
            }
            catch (Exception err)
            {
                _logger.LogError(err, "EventsAuthenticationCompleted failed");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }

        private async Task SpecifyCode()
        {
            // Persisting the flag first means it is already saved when the code page opens.
            EnterCodeButtonPressed = true;
            await _navigationService.PushAsync(new EnterCodePage());
        }

        /// <summary>
        /// Stored in Preferences, so the value survives app restarts; the setter also raises the
        /// change for bindings.
        /// </summary>
        public bool EnterCodeButtonPressed
        {
            get => Preferences.Get("EnterCodeButtonPressed", false);
            set
            {
                Preferences.Set("EnterCodeButtonPressed", value);
                OnPropertyChanged(nameof(EnterCodeButtonPressed));
            }
        }

        private async Task OpenEventsPage()
        {
            // An existing personal session opens the events page without authenticating again.
            if (PersonalAuthService.HasActiveSession)
            {
                await _navigationService.PushAsync(new EventsPage());
                return;
            }

            try
            {
                // As in `CreateIdentification`, the result arrives later through
                // `AuthenticationCompleted`, so `EventsAuthenticationCompleted` is subscribed only
                // when authentication actually starts.
                if (await PersonalAuthService.Authenticate(AuthMethod.Undefined))
                {
                    PersonalAuthService.AuthenticationCompleted += EventsAuthenticationCompleted;
                }
            }
            catch (Exception ex) when (ex.Message.Contains("No Activity found"))
            {
                IsBusy.Value = false;
                await CurrentPage.DisplayAlert(AppResources.FrejaNotInstalled);
            }
            catch (Exception err)
            {
                IsBusy.Value = false;
                _logger.LogError(err, "Failed to init personal authentication");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                // Also clears busy after a successful start, since the auth flow itself continues
                // outside this method.
                IsBusy.Value = false;
            }
        }

        private async void EventsAuthenticationCompleted(object sender, PersonalAuthResult e)
        {
            try
            {
                // Unsubscribes first, for the same single-delivery reason as the private flow.
                PersonalAuthService.AuthenticationCompleted -= EventsAuthenticationCompleted;

                if (e.IsValidated)
                {
                    // A validated sign-in may have changed the auth method and user state, so the
                    // image and user context bindings are refreshed before leaving.
                    OnPropertyChanged(nameof(EventsImageSource));
                    OnPropertyChanged(nameof(UserContext));
                    await _navigationService.PushAsync(new EventsPage());
                }
                else
                {
                    if (!e.UserCanceled)
                    {
                        await CurrentPage.DisplayErrorAlert(AppResources.ErrorIdVerificationFailed);
                    }
                }
            }
            catch (Exception err)
            {
                _logger.LogError(err, "EventsAuthenticationCompleted failed");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }
    }
}
