/*
 * Page model for entering a six-digit session code, one character per field. Each digit setter
 * calls DigitChanged, which checks the code and raises focus events for the view. Once all six
 * fields are filled, ValidateCode looks the code up with a basic-auth token and fills the shared
 * session context. It then opens the incoming session page and clears the digits. A not-found
 * reply clears the fields and shows the not-found text; any other failure is logged and an error
 * alert is shown.
 */
using Handyman.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.DataModels;
using RensaNor.App.Exceptions;
using RensaNor.App.Extensions;
using RensaNor.App.Services.Navigation;
using RensaNor.App.Services.Session;
using RensaNor.App.Services.UserContext;
using RensaNor.App.UI.Session.Incoming;
using System;
using System.Net;
using Microsoft.Extensions.DependencyInjection;

namespace RensaNor.App.UI.ReadyToUse.EnterCode
{
    /// <summary>
    /// Registered as transient, so each resolve yields a new model whose digit fields start out
    /// null.
    /// </summary>
    [Service(typeof(EnterCodePageModel), ServiceLifetime.Transient)]
    public class EnterCodePageModel : ViewModelBase
    {
        private string _codeDigit1;
        private string _codeDigit2;
        private string _codeDigit3;
        private string _codeDigit4;
        private string _codeDigit5;
        private string _codeDigit6;

        private readonly IUserContext _userContext;
        private readonly IBrarotixApiClient _brarotixApiClient;
        private readonly ILogger<EnterCodePageModel> _logger;
        private readonly ISessionContext _sessionContext;

        /// <summary>
        /// Set true only after a not-found reply, and set back to false by the next digit change.
        /// </summary>
        public Observable<bool> ShowCodeNotFoundText { get; set; } = new Observable<bool>();
        public event EventHandler CodeNotFound;
        public event EventHandler FocusOnNextDigit;
        public event EventHandler CodeCleared;

        public EnterCodePageModel(
            INavigationService navigationService,
            IUserContext userContext,
            IBrarotixApiClient brarotixApiClient,
            ILogger<EnterCodePageModel> logger,
            ISessionContext sessionContext)
            : base(navigationService)
        {
            _userContext = userContext;
            _brarotixApiClient = brarotixApiClient;
            _logger = logger;
            _sessionContext = sessionContext;

            ShowInfoButton.Value = true;
        }

        public string CodeDigit1
        {
            get => _codeDigit1;
            set
            {
                // Input that is neither a digit nor empty leaves the field unchanged, but
                // DigitChanged still runs with the rejected value.
                if (value.IsDigit() || value.IsNullOrEmpty())
                    _codeDigit1 = value;

                DigitChanged(nameof(CodeDigit1), value);
            }
        }
        public string CodeDigit2
        {
            get => _codeDigit2;
            set
            {
                if (value.IsDigit() || value.IsNullOrEmpty())
                    _codeDigit2 = value;

                DigitChanged(nameof(CodeDigit2), value);
            }
        }
        public string CodeDigit3
        {
            get => _codeDigit3;
            set
            {
                if (value.IsDigit() || value.IsNullOrEmpty())
                    _codeDigit3 = value;

                DigitChanged(nameof(CodeDigit3), value);
            }
        }
        public string CodeDigit4
        {
            get => _codeDigit4;
            set
            {
                if (value.IsDigit() || value.IsNullOrEmpty())
                    _codeDigit4 = value;

                DigitChanged(nameof(CodeDigit4), value);
            }
        }
        public string CodeDigit5
        {
            get => _codeDigit5;
            set
            {
                if (value.IsDigit() || value.IsNullOrEmpty())
                    _codeDigit5 = value;

                DigitChanged(nameof(CodeDigit5), value);
            }
        }
        public string CodeDigit6
        {
            get => _codeDigit6;
            set
            {
                if (value.IsDigit() || value.IsNullOrEmpty())
                    _codeDigit6 = value;

                DigitChanged(nameof(CodeDigit6), value);
            }
        }

        /// <summary>
        /// ValidateCode is async void, so it runs synchronously up to its first await. The
        /// not-found text is therefore reset before PropertyChanged is raised. An empty value never
        /// moves focus.
        /// </summary>
        private void DigitChanged(string propertyName, string newDigitValue)
        {
            ValidateCode();

            OnPropertyChanged(propertyName);

            if (newDigitValue.HasValue())
                FocusOnNextDigit?.Invoke(this, EventArgs.Empty);
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Only on the first appearance does the view get a focus request, which puts it on the
            // first digit.
            if (IsFirstAppear)
                FocusOnNextDigit?.Invoke(this, EventArgs.Empty);
        }

        private async void ValidateCode()
        {
            ShowCodeNotFoundText.Value = false; // Reset it when new characters are filled in

            // Null fields concatenate as empty strings. For example, "4"+"0"+"7"+null+"1"+"2"
            // gives "40712", length 5, and the method returns early; six filled fields give length
            // 6.
            var completeCode = CodeDigit1 + CodeDigit2 + CodeDigit3 + CodeDigit4 + CodeDigit5 + CodeDigit6;

            if (completeCode.Length != 6)
                return;

            try
            {
                IsBusy.Value = true;

                var authHeaderData = AuthHeaderData.ForBasicAuth(await _userContext.GetBasicToken());
                var sessionIdentification = await _brarotixApiClient.Identification.GetByCode(completeCode, authHeaderData);

                // The session context is keyed by the code and marked as manual. Its expiry and
                // counterpart come from the identification reply.
                _sessionContext.Clear(completeCode);
                _sessionContext.IsManualCode = true;
                _sessionContext.SetExpiresAt(sessionIdentification.ExpiresIn);
                _sessionContext.Counterpart.SetFromIdentification(sessionIdentification, true);

                await _navigationService.PushAsync(new IncomingSessionPage());
                _navigationService.RemovePage(CurrentPage);
                // Clearing runs each setter again, which calls ValidateCode with an empty code
                // that returns at the length check.
                CancelCode();
            }
            catch (HttpResponseException httpResponseException) when (httpResponseException.StatusCode == HttpStatusCode.NotFound)
            {
                IsBusy.Value = false;
                // ClearCode must come before setting ShowCodeNotFoundText: each cleared digit goes
                // through ValidateCode, which would reset the text to false.
                ClearCode();

                ShowCodeNotFoundText.Value = true;
                CodeNotFound?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                // The entered code is included in the log message; the fields are not cleared on
                // this path.
                _logger.LogError(exception, "Failed to get session by code: " + completeCode);
                await CurrentPage.DisplayErrorAlert();
            }
            finally
            {
                IsBusy.Value = false;
            }
        }

        /// <summary>
        /// Each assignment goes through its setter, so each raises PropertyChanged. Focus does not
        /// move because the values are empty. CodeCleared fires once, after all six fields are
        /// cleared.
        /// </summary>
        private void ClearCode()
        {
            CodeDigit1 = "";
            CodeDigit2 = "";
            CodeDigit3 = "";
            CodeDigit4 = "";
            CodeDigit5 = "";
            CodeDigit6 = "";
            CodeCleared?.Invoke(this, EventArgs.Empty);
        }

        private void CancelCode()
        {
            ClearCode();
        }
    }
}
