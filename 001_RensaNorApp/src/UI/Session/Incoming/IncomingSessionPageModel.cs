/*
 * View model for a page that shows an incoming identification session and lets the user reply by
 * identifying themselves. On first appearance it looks up the counterpart by session code when
 * needed, then starts a one-shot auto-close timer and a one-second countdown. Replying goes
 * through either organization sign-in or personal authentication. Both paths post a Reply to the
 * Brarotix identification API with the session code and then mark Me as identified. SessionContext
 * carries expiry, Me and Counterpart between these steps, and _pageClosed tells both timers that
 * ClosePage already ran.
 */
using System;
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
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Views.Popups.SelectAuth;
using Xamarin.Forms;

namespace RensaNor.App.UI.Session.Incoming
{
    [Service(typeof(IncomingSessionPageModel), ServiceLifetime.Transient)]
    public class IncomingSessionPageModel : ViewModelBase
    {
        public ISessionContext SessionContext { get; }
        public IUserContext UserContext { get; }

        public IPersonalAuthService PersonalAuthService { get; }

        /// <summary>
        /// Uses only the Minutes and Seconds components, each padded to two digits, so 125 seconds
        /// left gives "02:05".
        /// </summary>
        public string ReplyTimeLeftAsString => ReplyTimeLeft.Minutes.ToString("D2") + ":" + ReplyTimeLeft.Seconds.ToString("D2");
        /// <summary>
        /// True whenever ReplyTimeLeft yields zero, which also covers a missing expiry and an
        /// already identified Me, not only elapsed time.
        /// </summary>
        public bool ReplyTimeExpired => ReplyTimeLeft.TotalSeconds == 0;

        /// <summary>
        /// Set by ClosePage and read by both timer callbacks so they neither close the page again
        /// nor keep ticking.
        /// </summary>
        private bool _pageClosed;

        private readonly IOrganizationAuthService _organizationAuthService;
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly ILogger<IncomingSessionPageModel> _logger;

        public IncomingSessionPageModel(
            INavigationService navigationService,
            ISessionContext sessionContext,
            IUserContext userContext,
            IOrganizationAuthService organizationAuthService,
            IPersonalAuthService personalAuthService,
            IBrarotixApiClient brarotixApiClient,
            ILogger<IncomingSessionPageModel> logger) : base(navigationService)
        {
            SessionContext = sessionContext;
            UserContext = userContext;
            _organizationAuthService = organizationAuthService;
            PersonalAuthService = personalAuthService;
            _brarotixApiClient = brarotixApiClient;
            _logger = logger;
            // Both auth services raise SignInStarting, so IsBusy turns on for either flow; the
            // identify methods clear it in their finally blocks.
            _organizationAuthService.SignInStarting += SignInStarting;
            PersonalAuthService.SignInStarting += SignInStarting;
        }

        private void SignInStarting(object sender, EventArgs e)
        {
            IsBusy.Value = true;
        }

        /// <summary>
        /// Expansion is allowed once the counterpart is identified, and always on small devices.
        /// </summary>
        public bool EnableMyInfoExpansion
            => SessionContext.Counterpart.IsIdentified || IsSmallDevice;

        public ImageSource CircleImage => SessionContext.Counterpart.ImageSource;
        /// <summary>
        /// Null checks make this null when there is no partner URL; otherwise the image is fetched
        /// with caching valid for ten minutes.
        /// </summary>
        public ImageSource PartnerCircleImage => SessionContext?.Counterpart?.PartnerImageUrl == null ? null :
            new UriImageSource
            {
                Uri = new Uri(SessionContext.Counterpart.PartnerImageUrl),
                CacheValidity = TimeSpan.FromMinutes(10),
                CachingEnabled = true
            };
        private TimeSpan ReplyTimeLeft
        {
            get
            {
                // Zero when there is no expiry, the expiry is already past, or Me is identified;
                // the last case stops the countdown after a successful reply.
                if (!SessionContext.ExpiresAt.HasValue
                    || SessionContext.ExpiresAt.Value < DateTimeOffset.Now
                    || SessionContext.Me.IsIdentified)
                    return TimeSpan.FromSeconds(0);

                // Example: an expiry 90 seconds ahead yields 00:01:30, shown as "01:30".
                return (SessionContext.ExpiresAt.Value - DateTimeOffset.Now);
            }
        }
        public Command IdentifyBackCommand { get; set; }

        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();
            // Executable only for live sessions not yet answered; DoPropertyChanged calls
            // ChangeCanExecute so the button updates after identification.
            IdentifyBackCommand = new Command(async arg => await IdentifyYourself(), arg => !SessionContext.IsOpenedFromHistory && !SessionContext.Me.IsIdentified);

            // Back and close both go through ClosePage so the session is cleared and the timers
            // see _pageClosed.
            BackCommand = new Command(async () =>
                await ClosePage());

            CloseCommand = new Command(async () => await ClosePage());
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Raised both before and after the first-appearance work so bindings show initial
            // values and then the fetched counterpart and expiry.
            DoPropertyChanged();

            if (IsFirstAppear)
            {
                // Fetches only when a code exists but the counterpart has no name yet; on failure
                // GetCounterpart has already alerted, and the timers are never started.
                if (SessionContext.Code.HasValue() && SessionContext.Counterpart.Name.IsNullOrEmpty())
                {
                    if (!await GetCounterpart(SessionContext.Code)) return;
                }

                // ReplyTimeLeft is read when this timer is created, so the expiry set by
                // GetCounterpart must be in place first.
                StartAutoCloseTimer();

                StartReplyCountDown();
            }

            DoPropertyChanged();
        }

        private async Task<bool> GetCounterpart(string sessionCode)
        {
            try
            {
                IsBusy.Value = true;

                // Looks up the session with the user's basic token; ExpiresIn becomes the expiry
                // that drives both timers.
                var authData =  AuthHeaderData.ForBasicAuth(await UserContext.GetBasicToken());
                var info = await _brarotixApiClient.Identification.GetByCode(sessionCode, authData);

                SessionContext.SetExpiresAt(info.ExpiresIn);
                SessionContext.Counterpart.SetFromIdentification(info, true);
                DoPropertyChanged();
            }
            catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 means the code matches no identification, so the page alerts and returns
                // to the ready-to-use page.
                await CurrentPage.DisplayErrorAlert(AppResources.IdentificationNotFound);
                await _navigationService.PopToReadyToUse();
                return false;
            }
            catch (Exception e)
            {
                // Any other failure is logged and alerted, but the page stays open.
                _logger.LogError(e, $"Failed to open session with session code: {sessionCode}");
                await CurrentPage.DisplayErrorAlert();
                return false;
            }
            finally
            {
                // Runs on every exit path, including both early returns.
                IsBusy.Value = false;
            }

            return true;
        }

        private async Task IdentifyYourself()
        {
            // The chooser popup is offered only to users who are both privately registered and
            // connected to an organization; a null or Undefined result means nothing was chosen.
            if (UserContext.IsRegisteredPrivate && UserContext.IsConnectedToAnyOrganization)
            {
                var select = await _navigationService.ShowPopupAsync(new SelectAuthPopup(true, true));
                if (select == null || select.AuthenticationMethod == AuthMethod.Undefined)
                    return;

                if (select.IsPersonal)
                {
                    // Stored on the service so ReIdentificationSucceeded can record which personal
                    // method was used.
                    PersonalAuthService.PersonalAuthMethod = select.AuthenticationMethod;
                    await IdentifyYourselfPrivate();
                }
                else
                {
                    await IdentifyYourselfAsOrganization(select.SelectedOrganization);
                }
            }
            else if (UserContext.IsConnectedToAnyOrganization)
            {
                await IdentifyYourselfAsOrganization();
            }
            else
            {
                await IdentifyYourselfPrivate();
            }
        }

        private async Task IdentifyYourselfAsOrganization(Organization organization = null)
        {
            try
            {
                // Auth state is cleared before SignInAsync, so the token read after success comes
                // from this sign-in.
                _organizationAuthService.ClearAuth();
                
                var result = await _organizationAuthService.SignInAsync(organization);
                // Any status other than Success or Failed just falls through to the finally block.
                if (result.Status == SignInStatus.Success)
                {
                    SessionContext.Me.SetFromSignInResult(result);

                    var authData = AuthHeaderData.ForAzureAdAuth(_organizationAuthService.AuthToken);

                    await _brarotixApiClient.Identification.Reply(
                        sessionCode: SessionContext.Code,
                        authHeaderData: authData);
                    
                    ReIdentificationSucceeded();
                }
                else if (result.Status == SignInStatus.Failed)
                {
                    await CurrentPage.DisplayErrorAlert(AppResources.ErrorSignInFailed);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to open session with manual code");

                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }
        
        private async Task IdentifyYourselfPrivate()
        {
            try
            {
                // Authenticate only starts the flow, and the outcome arrives later through
                // AuthenticationCompleted. The handler is therefore attached only when the start
                // succeeded, and the finally block clears IsBusy before that event fires.
                var authOk = await PersonalAuthService.Authenticate(AuthMethod.Undefined);

                if (authOk) PersonalAuthService.AuthenticationCompleted += IdentificationAuthenticationCompleted;
            }
            catch (Exception e) when (e.Message.Contains("No Activity found"))
            {
                // An exception message containing "No Activity found" is treated as the
                // authenticator app being absent and gets its own alert instead of a logged error.
                IsBusy.Value = false;
                await CurrentPage.DisplayAlert(AppResources.FrejaNotInstalled);
            }
            catch (Exception e)
            {
                IsBusy.Value = false;
                _logger.LogError(e, "Failed to init personal authentication");

                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }
        private async void IdentificationAuthenticationCompleted(object sender, PersonalAuthResult e)
        {
            try
            {
                // Detaching first makes the handler run once per attempt, so repeated attempts
                // don't stack subscriptions.
                PersonalAuthService.AuthenticationCompleted -= IdentificationAuthenticationCompleted;
                // A validated result sends the reply, an unvalidated one shows an error, and a
                // user cancellation passes silently.
                if (e.IsValidated)
                {
                    SessionContext.Me.Init(e.Name, false);

                    // The reply carries the service's auth header together with this
                    // authentication's reference id.
                    var authData = new AuthHeaderData(
                        authHeader: PersonalAuthService.AuthHeader,
                        reference: e.ReferenceId);

                    await _brarotixApiClient.Identification.Reply(
                        sessionCode: SessionContext.Code,
                        authHeaderData: authData);
                    
                    ReIdentificationSucceeded();
                }
                else if (!e.UserCanceled)
                    await CurrentPage.DisplayErrorAlert(AppResources.ErrorIdVerificationFailed);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "EventsAuthenticationCompleted failed");
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }

        private void ReIdentificationSucceeded()
        {
            // ClosePage checks ShowCloseButton, so after a reply closing pops to the ready-to-use
            // page instead of one page back.
            ShowCloseButton.Value = true;
            ShowBackButton.Value = false;

            // Records AzureAd for organization identities; otherwise it records the personal
            // method stored on the service.
            SessionContext.Me.SetAsIdentified(SessionContext.Me.IsOrganization 
                ? AuthMethod.AzureAd 
                : PersonalAuthService.PersonalAuthMethod, null);
            
            SessionContext.Counterpart.HasSeenIdentification = true;
            DoPropertyChanged();
        }

        public async Task ClosePage()
        {
            // Set before any awaiting so pending timer callbacks see the page as closed.
            _pageClosed = true;

            SessionContext.Clear("");

            if (ShowCloseButton.Value)
            {
                await _navigationService.PopToReadyToUse();
            }
            else
            {
                await _navigationService.PopAsync(false);
            }
        }

        private void StartAutoCloseTimer()
        {
            // Sessions opened from history never close by themselves.
            if (SessionContext.IsOpenedFromHistory) return;

            // A one-shot timer due after the reply time remaining at this moment; returning false
            // prevents it from repeating, and the close is marshalled to the main thread for
            // navigation.
            Device.StartTimer(ReplyTimeLeft, () =>
            {
                if (_pageClosed == false)
                {
                    Device.BeginInvokeOnMainThread(async () => await ClosePage());
                }

                return false;
            });
        }

        private void StartReplyCountDown()
        {
            // Refreshes the countdown bindings every second. It keeps repeating while time remains
            // and the page is open, so it also stops on the next tick after Me becomes identified,
            // because ReplyTimeLeft then reads zero.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                OnPropertyChanged(nameof(ReplyTimeLeftAsString));
                OnPropertyChanged(nameof(ReplyTimeExpired));
                
                return ReplyTimeLeft > TimeSpan.FromSeconds(0) && !_pageClosed;
            });
        }
        
        /// <summary>
        /// Central refresh of every computed binding, plus re-evaluation of whether
        /// IdentifyBackCommand can execute.
        /// </summary>
        private void DoPropertyChanged()
        {
            OnPropertyChanged(nameof(SessionContext));
            OnPropertyChanged(nameof(ReplyTimeLeftAsString));
            OnPropertyChanged(nameof(CircleImage));
            OnPropertyChanged(nameof(PartnerCircleImage));
            OnPropertyChanged(nameof(ReplyTimeExpired));
            OnPropertyChanged(nameof(EnableMyInfoExpansion));
            IdentifyBackCommand.ChangeCanExecute();
        }
    }
}
