/*
 * Runs Freja eID personal identification with the same two-step shape as the BankID provider.
 * Authenticate creates a transaction through the API client, stores its reference and opens the
 * Freja app with it and the app's callback scheme. Validate verifies the stored reference, maps
 * the response or any exception into a PersonalAuthResult and then clears the reference.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RensaNor.App.ApiClients.Brarotix;
using RensaNor.App.Constants;
using RensaNor.App.DataModels;
using RensaNor.App.Exceptions;
using RensaNor.App.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RensaNor.App.Services.Auth.Personal
{
    [ServiceAttribute(typeof(IFrejaAuthProvider), ServiceLifetime.Singleton)]
    public class FrejaAuthProvider : IFrejaAuthProvider
    {
        private string _frejaReferenceId;
        private readonly ILogger<FrejaAuthProvider> _logger;
        private readonly IBrarotixApiClient _brarotixApiClient;

        public FrejaAuthProvider(
            ILogger<FrejaAuthProvider> logger,
            IBrarotixApiClient brarotixApiClient)
        {
            _logger = logger;
            _brarotixApiClient = brarotixApiClient;
        }

        public AuthMethod AuthMethod => AuthMethod.Freja;

        public async Task Authenticate()
        {
            _logger.LogCustomInfo("OPENING_FREJA");
            var header = await _brarotixApiClient.Freja.Create();
            _frejaReferenceId = header.Reference; 
            // The transaction reference itself is passed to the app; there is no separate
            // autostart token here.
            await OpenFrejaApp(header.Reference);
        }

        public async Task<PersonalAuthResult> Validate()
        {
            PersonalAuthResult validationResult;
            try
            {
                var response = await _brarotixApiClient.Freja.Verify(_frejaReferenceId);
                validationResult = new PersonalAuthResult
                {
                    IsValidated = response.IsValidated,
                    UserCanceled = response.UserCanceled,
                    ReferenceId = _frejaReferenceId,
                    Name = response.FullName,
                    AuthMethod = AuthMethod.Freja,
                    TimeToLive = response.TimeToLive
                };
            }
            catch (Exception ex)
            {
                // No status code gets special handling here, so this provider never reports
                // IsUnderAge.
                validationResult = new PersonalAuthResult
                {
                    IsValidated = false,
                    Exception = ex,
                    AuthMethod = AuthMethod.Freja
                };
            }

            // Cleared on every path, so one reference is verified at most once.
            _frejaReferenceId = default;
            return validationResult;
        }

        private async Task OpenFrejaApp(string reference)
        {
            // The reference is URL-encoded, while the callback constant is inserted unchanged.
            var url = $"frejaeid://bindUserToTransaction?transactionReference={HttpUtility.UrlEncode(reference)}" +
                      $"&originAppScheme={Constants.Constants.AuthCallbackUrl}";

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
