/*
 * Drives the page where a user sends an identification request to a counterpart and waits for the
 * reply. On first appearance it does one of two things. If the session has a code but no phone
 * number, it starts a one-second reply countdown. Otherwise it asks the API whether the
 * counterpart's number is registered. A successful send stores the returned code and expiry in the
 * shared session context and starts the same countdown. Organization users authenticate with an
 * organization token and are asked to sign in again when it has expired, while personal users use
 * the personal auth header. Incoming opened or replied messages and every state change go through
 * DoPropertyChanged, which re-raises the computed properties and decides whether the close button
 * shows.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.ApiClients.Brarotix.Identification.Features.Send.Input;
using RensaNor.App.DataModels;
using RensaNor.App.Exceptions;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.Services.Auth.Personal;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.Toggles;
using RensaNor.App.Services.UserContext;
using RensaNor.App.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.UI.Session.Send
{
    /// <summary>
    /// Registered as transient, so each page gets its own model with its own flags and its own
    /// countdown state.
    /// </summary>
    [Handyman.DependencyInjection.Service(typeof(SendSessionPageModel), Microsoft.Extensions.DependencyInjection.ServiceLifetime.Transient)]
    public class SendSessionPageModel : ViewModelBase
    {
        private readonly IOrganizationAuthService _organizationAuthService;
        private readonly ITogglesService _togglesService;
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly ILogger<SendSessionPageModel> _logger;
        
        /// <summary>
        /// Set by ClosePage and read by the countdown timer callback, which stops ticking once it
        /// is true.
        /// </summary>
        private bool _pageClosed;

        public ISessionContext SessionContext { get; }
        public IUserContext UserContext { get; }
        public IPersonalAuthService PersonalAuthService { get; }
        
        /// <summary>
        /// Raised at the end of DoPropertyChanged, after all property notifications and the
        /// close-button decision, for listeners that want one signal per refresh.
        /// </summary>
        public event EventHandler PropertiesChanged;
        
        /// <summary>
        /// True when a session code is set but the counterpart has no phone number; such sessions
        /// skip the registration check and go straight to the countdown.
        /// </summary>
        public bool IsSessionWithoutPhoneNumber => SessionContext.Code.HasValue() && !SessionContext.Counterpart.PhoneNumber.HasValue();

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads IdentificationSent ||
        /// (IsOpenedFromHistory &amp;&amp; !IsManualCode).
        /// </summary>
        public bool EnableMyInfoExpansion => IdentificationSent || SessionContext.IsOpenedFromHistory && !SessionContext.IsManualCode;
        
        /// <summary>
        /// Set either by the constructor for history or manual-code sessions, or by a successful or
        /// conflicting send.
        /// </summary>
        public bool IdentificationSent { get; set; }
        /// <summary>
        /// Both registration flags start false, so the send button shows before the check finishes;
        /// after a successful check exactly one of them is true.
        /// </summary>
        public bool CounterpartIsRegistered { get; set; }
        public bool CounterpartIsNotRegistered { get; set; }
        
        /// <summary>
        /// Hidden once sent. When the counterpart is known to be unregistered, it shows only if SMS
        /// is allowed. Example: a personal user with an unregistered counterpart gets no button,
        /// while an organization user gets one labelled with the SMS suffix.
        /// </summary>
        public bool ShowSendButton => !IdentificationSent && (!CounterpartIsNotRegistered || AllowSms);
        public bool AllowSms => SessionContext.Me.IsOrganization;
        public string SendButtonText => !CounterpartIsNotRegistered ? AppResources.SendIdentification : $"{AppResources.SendIdentification} ({AppResources.Sms})";
        
        public Command SendIdentificationCommand { get; set; }
        public Command CallCommand { get; set; }
        
        /// <summary>
        /// Clamped to zero when there is no expiry or it has passed, otherwise the time remaining
        /// until ExpiresAt.
        /// </summary>
        public TimeSpan ReplyTimeLeft => SessionContext.ExpiresAt == null || SessionContext.ExpiresAt.Value < DateTimeOffset.Now ? TimeSpan.FromSeconds(0) : SessionContext.ExpiresAt.Value - DateTimeOffset.Now;
        /// <summary>
        /// Formats minutes and seconds with two digits each. Example: 4 minutes 7 seconds left
        /// gives "04:07".
        /// </summary>
        public string ReplyTimeLeftAsString => ReplyTimeLeft.Minutes.ToString("D2") + ":" + ReplyTimeLeft.Seconds.ToString("D2");
        /// <summary>
        /// In practice only the zero clamp in ReplyTimeLeft makes this true.
        /// </summary>
        public bool ReplyTimeExpired => ReplyTimeLeft.TotalSeconds == 0;

        public SendSessionPageModel(INavigationService navigationService, ISessionContext sessionContext, IUserContext userContext, IPersonalAuthService personalAuthService, IOrganizationAuthService organizationAuthService, ITogglesService togglesService, IBrarotixApiClient brarotixApiClient, ILogger<SendSessionPageModel> logger)
            : base(navigationService)
        {
            SessionContext = sessionContext;
            UserContext = userContext;
            PersonalAuthService = personalAuthService;
            _organizationAuthService = organizationAuthService;
            _togglesService = togglesService;
            _brarotixApiClient = brarotixApiClient;
            _logger = logger;

            // Marking these sessions as already sent hides the send button from the start and
            // enables the info expansion.
            if (SessionContext.IsOpenedFromHistory || SessionContext.IsManualCode)
                IdentificationSent = true;
        }

        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();

            // Back and Close both go through ClosePage, so the countdown stops and the session
            // context is cleared however the page is left.
            SendIdentificationCommand = new Command(async () => await SendIdentification()); 
            CallCommand = new Command(() => Call());
            BackCommand = new Command(async () => await ClosePage());
            CloseCommand = new Command(async () => await ClosePage());
        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();

            // Subscriptions are keyed by the message type name and must be paired with the
            // Unsubscribe calls below.
            MessagingCenter.Subscribe<IdentificationOpenedMessage>(this, nameof(IdentificationOpenedMessage), message => HandleIdentificationOpened());
            MessagingCenter.Subscribe<IdentificationRepliedMessage>(this, nameof(IdentificationRepliedMessage), message => HandleIdentificationReplied());
        }

        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            
            MessagingCenter.Unsubscribe<IdentificationOpenedMessage>(this, nameof(IdentificationOpenedMessage));
            MessagingCenter.Unsubscribe<IdentificationRepliedMessage>(this, nameof(IdentificationRepliedMessage));
        }

        private void StartReplyCountDown()
        {
            // Ticks every second to refresh the countdown bindings. Returning false stops the
            // timer, which happens once the time runs out or the page has been closed.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                OnPropertyChanged(nameof(ReplyTimeLeftAsString));
                OnPropertyChanged(nameof(ReplyTimeLeft));
                OnPropertyChanged(nameof(ReplyTimeExpired));
                
                return ReplyTimeLeft > TimeSpan.FromSeconds(0) && !_pageClosed;
            });
        }

        private void HandleIdentificationOpened()
        {
            // Marshalled to the UI thread so the property notifications are raised there, whatever
            // thread publishes the message.
            Device.BeginInvokeOnMainThread(() =>
            {
                _logger.LogCustomInfo("NotificationRetrieved", "opened");
                
                DoPropertyChanged();
            });
        }

        private void HandleIdentificationReplied()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _logger.LogCustomInfo("NotificationRetrieved", "replied");
                
                DoPropertyChanged();
            });
        }

        /// <summary>
        /// Runs on every appearance, but the countdown or registration check happens only on the
        /// first one and never for sessions opened from history. DoPropertyChanged always runs
        /// afterwards to refresh the bindings.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (IsFirstAppear && !SessionContext.IsOpenedFromHistory)
            {
                if (IsSessionWithoutPhoneNumber)
                {
                    StartReplyCountDown();
                }
                else
                {
                    await CheckIfCounterpartIsRegistered();
                }
            }
            
            DoPropertyChanged();
        }

        /// <summary>
        /// Organization users send their Azure AD token; personal users send the header data held
        /// by the personal auth service.
        /// </summary>
        private AuthHeaderData GetAuthHeaderData()
        {
            return SessionContext.Me.IsOrganization ? 
                AuthHeaderData.ForAzureAdAuth(_organizationAuthService.AuthToken) : 
                PersonalAuthService.AuthHeaderData;
        }
        
        private async Task CheckIfCounterpartIsRegistered()
        {
            try
            {
                IsBusy.Value = true;
                
                var guestAuthData = GetAuthHeaderData();
                CounterpartIsRegistered = await _brarotixApiClient.User.IsRegistered(SessionContext.Counterpart.PhoneNumber, guestAuthData);
                CounterpartIsNotRegistered = !CounterpartIsRegistered;
                
                DoPropertyChanged();
            }
            catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.Unauthorized && SessionContext.Me.IsOrganization && _organizationAuthService.LoginExpired)
            {
                await CurrentPage.DisplayAlert(AppResources.TokenExpiredMessage);
                await _navigationService.PopToReadyToUse();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to check if counterpart is registered");
                
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                // Clears the busy indicator on every path, including both catch branches.
                IsBusy.Value = false;
            }
        }

        private void Call()
        {
            _logger.LogCustomInfo("DIAL");
            
            PhoneDialer.Open(SessionContext.Counterpart.PhoneNumber);
        }

        /// <summary>
        /// If the organization login has already expired, the user signs in again before sending,
        /// and the send is abandoned unless that succeeds. The command always passes a null
        /// pushDelay; a retry passes on whatever it was given.
        /// </summary>
        private async Task SendIdentification(TimeSpan? pushDelay = null)
        {
            if (SessionContext.Me.IsOrganization && _organizationAuthService.LoginExpired)
            {
                var signedInWithSameOrganization = await SignInWithSameOrganization();

                if (!signedInWithSameOrganization)
                    return;
            }

            try
            {
                IsBusy.Value = true;

                var authHeaderData = GetAuthHeaderData();
                
                var response = await _brarotixApiClient.Identification.Send(SessionContext.Counterpart.PhoneNumber, pushDelay, authHeaderData, SessionContext.Me.PartnerOrganizationId);

                // AlreadySent is treated like Success: the returned code and expiry are stored in
                // the session context and the countdown starts.
                if (response.Status == SendStatus.Success || response.Status == SendStatus.AlreadySent)
                {
                    IdentificationSent = true;
                    // The code names this session in the pushes that tell it was opened and answered.
                    SessionContext.Code = response.Code;
                    // Must precede StartReplyCountDown, because the timer's stop condition reads
                    // the expiry through ReplyTimeLeft.
                    SessionContext.SetExpiresAt(response.ExpiresIn);
                    
                    DoPropertyChanged();
                    
                    StartReplyCountDown();
                }
                else if (response.Status == SendStatus.NeedToIdentify)
                {
                    await CurrentPage.DisplayErrorAlert(AppResources.ErrorNeedToIdentifyTitle);
                }
                else if (response.Status == SendStatus.PushRateLimited)
                {
                    await CurrentPage.DisplayErrorAlert(AppResources.ErrorCooldownNoSmsTitle);
                }
                else
                {
                    switch (response.Status)
                    {
                        case SendStatus.IpRateLimited:
                            _logger.LogCustomInfo("Error", "SendRateLimited");
                            await CurrentPage.DisplayErrorAlert(AppResources.ErrorRateLimitedTitle);
                            break;
                        
                        case SendStatus.InvalidNumber:
                            _logger.LogCustomInfo("Error", "InvalidNumber");
                            await CurrentPage.DisplayErrorAlert(AppResources.ErrorInvalidNumberTitle);
                            break;

                        case SendStatus.InsufficientTwoFactorBalance:
                            _logger.LogError("Insufficient balance for 2FA.");
                            await CurrentPage.DisplayErrorAlert(AppResources.ErrorOther);
                            break;
                        
                        default:
                            _logger.LogError("Failed to send identification request. Received unknown send status: {Response}", JsonConvert.SerializeObject(response));
                            await CurrentPage.DisplayErrorAlert(AppResources.ErrorOther);
                            break;
                    }
                }
            }
            catch (HttpResponseException e) when (e.StatusCode == HttpStatusCode.Unauthorized && SessionContext.Me.IsOrganization && _organizationAuthService.LoginExpired)
            {
                var signedInWithSameOrganization = await SignInWithSameOrganization();

                if (!signedInWithSameOrganization)
                    return;
                
                await SendIdentification(pushDelay);
            }
            catch (ConflictException) 
            {
                IdentificationSent = true;
                    
                DoPropertyChanged();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to send identification");
                
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }
        
        /// <summary>
        /// Returns true only for a successful sign-in. A failed sign-in shows an alert, and any
        /// other status returns false without a message.
        /// </summary>
        private async Task<bool> SignInWithSameOrganization()
        {
            var result = await _organizationAuthService.SignInWithLastUsedOrganizationAsync();

            switch (result.Status)
            {
                case SignInStatus.Success:
                    return true;
                case SignInStatus.Failed:
                    await CurrentPage.DisplayErrorAlert(AppResources.ErrorSignInFailed);
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The flags and derived properties are not stored with notification, so every change must
        /// call this to refresh the bindings.
        /// </summary>
        private void DoPropertyChanged()
        {
            OnPropertyChanged(nameof(SessionContext));
            OnPropertyChanged(nameof(CounterpartIsRegistered));
            OnPropertyChanged(nameof(CounterpartIsNotRegistered));
            OnPropertyChanged(nameof(ShowSendButton));
            OnPropertyChanged(nameof(SendButtonText));
            OnPropertyChanged(nameof(EnableMyInfoExpansion));
            OnPropertyChanged(nameof(IdentificationSent));

            if (SessionContext.IsOpenedFromHistory)
            {
                // History sessions never show the close button. Without a phone number, it appears
                // once the counterpart has seen the identification; otherwise it appears once this
                // user is identified.
                ShowCloseButton.Value = false;
            }
            else if (IsSessionWithoutPhoneNumber)
            {
                ShowCloseButton.Value = SessionContext.Counterpart.HasSeenIdentification;
            }
            else
            {
                ShowCloseButton.Value = SessionContext.Me.IsIdentified;
            }
            
            PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets _pageClosed first so the countdown stops on its next tick. History sessions clear
        /// everything and pop one page. When the close button is showing, everything is cleared and
        /// the app returns to the ready-to-use page. Otherwise the initial session setup is kept
        /// and one page is popped.
        /// </summary>
        public async Task ClosePage()
        {
            _pageClosed = true;
            
            if (SessionContext.IsOpenedFromHistory)
            {
                SessionContext.Clear();
                await _navigationService.PopAsync(false);
            }
            else if (ShowCloseButton.Value)
            {
                SessionContext.Clear();
                await _navigationService.PopToReadyToUse();
            }
            else
            {
                SessionContext.ClearAllButTheInitialSessionSetup();
                await _navigationService.PopAsync(false);
            }
        }
    }
}
