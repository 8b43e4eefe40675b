/*
 * Runs BankID personal identification in two steps that share one stored reference. Authenticate
 * asks the API client to create an order, keeps its reference and opens the BankID app. The app
 * gets the autostart token and a redirect back to the app's callback. Validate verifies that
 * reference and turns the response, or any failure, into a PersonalAuthResult. It then clears the
 * reference, so each order is verified at most once.
 */
using System;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.DataModels;
using RensaNor.App.Exceptions;
using RensaNor.App.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.Services.Auth.Personal
{
    [ServiceAttribute(typeof(IBankIdAuthProvider), ServiceLifetime.Singleton)]
    public class BankIdAuthProvider : IBankIdAuthProvider
    {
        private readonly IBrarotixApiClient _securufidApiClient;
        private readonly ILogger<BankIdAuthProvider> _logger;
        private string _bankIdReferenceId;

        public BankIdAuthProvider(
            IBrarotixApiClient securufidApiClient,
            ILogger<BankIdAuthProvider> logger)
        {
            _securufidApiClient = securufidApiClient;
            _logger = logger;
        }

        public AuthMethod AuthMethod => AuthMethod.BankId;

        public async Task Authenticate()
        {
            _logger.LogCustomInfo("OPENING_BANKID");
            var header = await _securufidApiClient.BankId.Create();
            _bankIdReferenceId = header.Reference;
            await OpenBankIdApp(header.AutoStartToken.ToString());
        }

        public async Task<PersonalAuthResult> Validate()
        {
            PersonalAuthResult validationResult;
            try
            {
                var response = await _securufidApiClient.BankId.Verify(_bankIdReferenceId);
                validationResult = new PersonalAuthResult
                {
                    IsValidated = response.IsValidated,
                    UserCanceled = response.UserCanceled,
                    ReferenceId = _bankIdReferenceId,
                    Name = response.FullName,
                    AuthMethod = AuthMethod.BankId,
                    TimeToLive = response.TimeToLive
                };
            }
            catch (HttpResponseException ex) when (ex.StatusCode == (System.Net.HttpStatusCode)422)
            {
                // An HTTP 422 from verification is reported as an under-age user, without a
                // reference or name.
                validationResult = new PersonalAuthResult
                {
                    IsValidated = false,
                    IsUnderAge = true,
                    AuthMethod = AuthMethod.BankId
                };
            }
            catch (Exception ex)
            {
                // Every other failure is stored on the result instead of thrown, so Validate
                // returns a result object on all paths.
                validationResult = new PersonalAuthResult
                {
                    IsValidated = false,
                    Exception = ex,
                    AuthMethod = AuthMethod.BankId
                };
            }

            // Cleared on every path, so a second Validate without a new Authenticate sends a null
            // reference.
            _bankIdReferenceId = default;
            return validationResult;
        }

        /// <summary>
        /// On iOS the link goes through the launcher; other platforms open it with the browser.
        /// </summary>
        private async Task OpenBankIdApp(string autostartToken)
        {
            var url = $"https://app.bankid.com/?autostarttoken={autostartToken}&redirect={Constants.Constants.AuthCallbackUrl}";

            if (Device.RuntimePlatform == Device.iOS)
            {
                await Launcher.OpenAsync(url);
            }
            else
            {
                await Browser.OpenAsync(url);
            }
        }
    }
}
