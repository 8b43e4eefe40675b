/*
 * Drives phone-number verification during personal registration. On first appearance it starts an
 * SMS listener (Android only) and requests a verification, keeping the returned token in
 * _smsToken. The code comes either from typing or from an "OtpRecieved" messaging-center message,
 * and the verify command stays disabled until the code is six characters long. Verifying checks
 * the code with that token, registers the user by SMS, stores the result in the shared user
 * context and pops to the ready-to-use page. Both steps set IsBusy while running and show an alert
 * on failure.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.Exceptions;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.UserContext;
using Xamarin.Forms;

namespace RensaNor.App.UI.Register.Personal.Consent.VerifyPhone
{
    [Service(typeof(VerifyPhonePageModel), ServiceLifetime.Transient)]
    public class VerifyPhonePageModel : ViewModelBase
    {
        public Command VerifyCommand { get; set; }

        private string _verificationCode;
        public string VerificationCode
        {
            get => _verificationCode;
            set
            {
                _verificationCode = value;
                // Re-runs the command's can-execute check so the button enables as soon as the
                // sixth character arrives; the null check covers a set before SetupCommandHandlers
                // has created the command.
                VerifyCommand?.ChangeCanExecute();
            }
        }

        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly IUserContext _userContext;
        private readonly ILogger<VerifyPhonePageModel> _logger;

        /// <summary>
        /// Token from CreateVerification that both VerifyOtp and RegisterUserWithSms need; it stays
        /// null if verification is attempted before InitSmsFlow succeeds.
        /// </summary>
        private string _smsToken;

        public VerifyPhonePageModel(IBrarotixApiClient brarotixApiClient,
                                    IUserContext userContext,
                                    ILogger<VerifyPhonePageModel> logger,
                                    INavigationService navigationService)
                                    : base(navigationService)
        {
            _brarotixApiClient = brarotixApiClient;
            _userContext = userContext;
            _logger = logger;
        }
        protected override void SetupCommandHandlers()
        {
            base.SetupCommandHandlers();
            // Only length is checked, so "12345" keeps the button disabled while any six
            // characters, digits or not, enable it.
            VerifyCommand = new Command(async (arg) => await VerifyOtp(arg), (arg) => VerificationCode.HasValue() && VerificationCode.Length == 6);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // Limited to the first appearance so coming back to the page neither sends another SMS
            // nor replaces _smsToken.
            if (IsFirstAppear)
            {
                await InitSmsFlow();
            }
            base.ViewIsAppearing(sender, e);
        }

        private async Task InitSmsFlow()
        {
            try
            {
                IsBusy.Value = true;
                if (Device.RuntimePlatform == "Android")
                    DependencyService.Get<ISmsListener>().Start();
                _smsToken = await _brarotixApiClient.PhoneNumber.CreateVerification(_userContext.PhoneNumber);

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to init SMS flow");
                // The failure is not rethrown, so the page stays open without a token.
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }

        private async Task VerifyOtp(object arg)
        {
            try
            {
                IsBusy.Value = true;
                await _brarotixApiClient.PhoneNumber.VerifyOtp(_userContext.PhoneNumber, VerificationCode, _smsToken);
                // Runs only if VerifyOtp returned without throwing, so an unverified code never
                // registers the user.
                var registerResult = await _brarotixApiClient.User.RegisterUserWithSms(_userContext.PhoneNumber, _userContext.DeviceToken, _smsToken);

                _userContext.UserId = registerResult.UserId;
                if (registerResult.Token.HasValue()) await _userContext.SetBasicToken(registerResult.Token);
                // Marked registered only when a device token existed, since it was sent along with
                // the registration.
                if (_userContext.DeviceToken.HasValue())
                    _userContext.DeviceTokenRegistered = true;
                _userContext.UserLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                _userContext.PhoneNumberIsVerified = true;
                _userContext.JustRegisteredPrivate = true;
                await _navigationService.PopToReadyToUse();
            }
            catch (HttpResponseException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                await CurrentPage.DisplayAlert(AppResources.VerificationFailedTitle, AppResources.VerificationFailedMessage);
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to verify Otp");
                await CurrentPage.DisplayErrorAlert();
                return;
            }
            finally
            {
                // Runs after either catch returns as well, so the busy indicator is always
                // cleared.
                IsBusy.Value = false;
            }

        }

        protected override void SubscribeToMessages()
        {
            base.SubscribeToMessages();
            // Lets the Android SMS listener fill in the code without typing.
            MessagingCenter.Subscribe<OtpRecieved>(this, "OtpRecieved", message => OtpRecieved(message));
        }
        protected override void UnsubscribeFromMessages()
        {
            base.UnsubscribeFromMessages();
            // Removes the subscription so a page that is no longer shown stops receiving codes.
            MessagingCenter.Unsubscribe<OtpRecieved>(this, "OtpRecieved");
        }

        private void OtpRecieved(OtpRecieved message)
        {
            VerificationCode = message.Code;
            // Raised explicitly because the setter only refreshes the command and never notifies
            // the bound entry.
            this.OnPropertyChanged(nameof(VerificationCode));
        }
    }
}
