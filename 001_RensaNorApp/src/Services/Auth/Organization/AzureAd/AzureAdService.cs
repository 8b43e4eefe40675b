/*
 * Wraps MSAL for organization sign-in against Azure AD. Each public call builds a new public
 * client from the given client and tenant IDs. That client gets a platform-specific redirect URI
 * and an authority made of the login host plus the tenant. Sign-in runs the interactive flow in
 * the system browser with a forced login prompt. It then reads the ID token as a JWT to fill a
 * result with name, role, username, expiry and the raw token. Sign-out removes cached accounts one
 * at a time until the client reports none.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using Xamarin.Essentials;
using System.IdentityModel.Tokens.Jwt;

namespace RensaNor.App.Services.Auth.Organization.AzureAd
{
    [ServiceAttribute(typeof(IAzureAdService), ServiceLifetime.Singleton)]
    public class AzureAdService : IAzureAdService
    {
        /// <summary>
        /// CreateClient appends "/" and the tenant ID to this base, so tenant "abc" gives the base
        /// followed by "/abc".
        /// </summary>
        private readonly string Authority = "https://login.microsoftonline.com";
        /// <summary>
        /// Only the profile and openid scopes are requested, which is enough for the ID token whose
        /// claims are read after sign-in.
        /// </summary>
        private readonly string[] Scopes = new[] {"profile", "openid"};

        public AzureAdService() {}

        /// <summary>
        /// iOS uses an msauth.&lt;AppId&gt; scheme, and Android adds the AndroidMsalHash constant
        /// after the app ID. Any other platform gets an empty string.
        /// </summary>
        private string RedirectUri
        {
            get
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return $"msauth.{Constants.Constants.AppId}://auth";
                }

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    return $"msauth://{Constants.Constants.AppId}/{Constants.Constants.AndroidMsalHash}";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The keychain security group is the app ID. The true argument to WithAuthority asks MSAL
        /// to validate the authority.
        /// </summary>
        private IPublicClientApplication CreateClient(string clientId, string tenantId)
        {
            return PublicClientApplicationBuilder
                .Create(clientId)
                .WithIosKeychainSecurityGroup(Constants.Constants.AppId)
                .WithRedirectUri(RedirectUri)
                .WithAuthority(Authority + "/" + tenantId, true)
                .Build();
        }

        public async Task<AzureAdSignInResult> SignInAsync(string clientId, string tenantId, string loginHint)
        {
            var pca = CreateClient(clientId, tenantId);

            try
            {
                return await SignInWithUI(pca, loginHint);
            }
            catch (MsalUiRequiredException)
            {
                return await SignInWithUI(pca, loginHint);
            }
        }

        /// <summary>
        /// Uses the system browser because the embedded web view is off. ForceLogin asks for
        /// credentials even when a session exists, and the hint prefills the username. Cancellation
        /// and access_denied MSAL errors become Canceled and AccessDenied results; other exceptions
        /// reach the caller.
        /// </summary>
        private async Task<AzureAdSignInResult> SignInWithUI(IPublicClientApplication pca, string loginHint)
        {
            try
            {
                var authenticationResult = await pca.AcquireTokenInteractive(Scopes)
                    .WithParentActivityOrWindow(App.ParentWindow)
                    .WithUseEmbeddedWebView(false)
                    .WithPrompt(Prompt.ForceLogin)
                    .WithLoginHint(loginHint)
                    .ExecuteAsync();

                return CreateSuccessfulSignInResult(authenticationResult);
            }
            catch (MsalException ex) when (ex.ErrorCode == "authentication_canceled")
            {
                // Dialog closed.
                return new AzureAdSignInResult { Status = SignInStatus.Canceled };
            }
            catch (MsalException ex) when (ex.ErrorCode == "access_denied")
            {
                // Authentication error.
                return new AzureAdSignInResult { Status = SignInStatus.AccessDenied };
            }
        }

        /// <summary>
        /// ReadToken parses the ID token without checking its signature. A missing name,
        /// custom_role or preferred_username claim leaves that field null. ValidTo is the token's
        /// expiry in UTC, which OrganizationAuthService uses for its expiry check.
        /// </summary>
        private AzureAdSignInResult CreateSuccessfulSignInResult(AuthenticationResult authenticationResult)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.ReadToken(authenticationResult.IdToken) as JwtSecurityToken;
            
            var signInResult = new AzureAdSignInResult
            {
                Status = SignInStatus.Success,
                Name = token.Claims.FirstOrDefault(n => n.Type == "name")?.Value,
                Role = token.Claims.FirstOrDefault(n => n.Type == "custom_role")?.Value,
                Username = token.Claims.FirstOrDefault(n => n.Type == "preferred_username")?.Value,
                TokenValidToUtc = token.ValidTo,
                AuthToken = authenticationResult.IdToken
            };

            return signInResult;
        }

        public async Task SignOutAsync(string clientId, string tenantId)
        {
            // Without both IDs, no client is built and nothing is removed.
            if (clientId.IsNullOrEmpty() || tenantId.IsNullOrEmpty())
            {
                return;
            }

            var pca = CreateClient(clientId, tenantId);

            var accounts = await pca.GetAccountsAsync();
            // The account list is read again after each removal, so the loop ends only once the
            // cache reports no accounts.
            while (accounts.Any())
            {
                await pca.RemoveAsync(accounts.FirstOrDefault());
                accounts = await pca.GetAccountsAsync();
            }
        }
    }

    /// <summary>
    /// Adds the raw ID token and its UTC expiry to the shared sign-in result.
    /// </summary>
    public class AzureAdSignInResult : SignInResult
    {
        public DateTime TokenValidToUtc { get; set; }

        public string AuthToken { get; set; }
    }
}
