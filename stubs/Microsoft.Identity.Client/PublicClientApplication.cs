// Stand-in for the Microsoft.Identity.Client (MSAL) sign-in service, which needs Azure AD and the
// phone's browser. It signs in the work account named by the environment variables AZUREAD_NAME,
// AZUREAD_USERNAME and AZUREAD_ROLE and returns an unsigned ID token; with AZUREAD_CANCEL set, or
// no username, it fails as a closed sign-in dialog does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Identity.Client
{
    public interface IAccount
    {
        string Username { get; }
    }

    public interface IPublicClientApplication
    {
        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
        Task<IEnumerable<IAccount>> GetAccountsAsync();
        Task RemoveAsync(IAccount account);
    }

    public class Prompt
    {
        public static readonly Prompt ForceLogin = new Prompt();
    }

    public class AuthenticationResult
    {
        public string IdToken { get; internal set; }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage) : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public class PublicClientApplicationBuilder
    {
        private readonly string _clientId;
        private string _tenantId;

        private PublicClientApplicationBuilder(string clientId)
        {
            _clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId) => new PublicClientApplicationBuilder(clientId);

        /// <summary>
        /// The keychain group and the redirect URI are dropped here, while MSAL keeps them for the
        /// built application.
        /// </summary>
        public PublicClientApplicationBuilder WithIosKeychainSecurityGroup(string keychainSecurityGroup) => this;

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri) => this;

        public PublicClientApplicationBuilder WithAuthority(string authorityUri, bool validateAuthority)
        {
            _tenantId = authorityUri.TrimEnd('/').Split('/').Last();
            return this;
        }

        public IPublicClientApplication Build() => new PublicClientApplication(_clientId, _tenantId);
    }

    internal class Account : IAccount
    {
        public string Username { get; set; }
    }

    internal class PublicClientApplication : IPublicClientApplication
    {
        // Signed-in accounts per client and tenant, as MSAL's token cache keeps them.
        private static readonly ConcurrentDictionary<string, List<IAccount>> Accounts = new ConcurrentDictionary<string, List<IAccount>>();

        internal PublicClientApplication(string clientId, string tenantId)
        {
            ClientId = clientId;
            TenantId = tenantId;
        }

        internal string ClientId { get; }
        internal string TenantId { get; }
        private List<IAccount> SignedIn => Accounts.GetOrAdd(ClientId + "/" + TenantId, _ => new List<IAccount>());

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) => new AcquireTokenInteractiveParameterBuilder(this);

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            lock (SignedIn)
            {
                return Task.FromResult<IEnumerable<IAccount>>(SignedIn.ToList());
            }
        }

        public Task RemoveAsync(IAccount account)
        {
            lock (SignedIn)
            {
                SignedIn.Remove(account);
            }

            return Task.CompletedTask;
        }

        internal AuthenticationResult SignIn()
        {
            var username = Environment.GetEnvironmentVariable("AZUREAD_USERNAME");
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AZUREAD_CANCEL")) || string.IsNullOrEmpty(username))
            {
                throw new MsalException("authentication_canceled", "User canceled authentication.");
            }

            lock (SignedIn)
            {
                SignedIn.RemoveAll(a => a.Username == username);
                SignedIn.Add(new Account { Username = username });
            }

            var claims = new Dictionary<string, object>
            {
                ["name"] = Environment.GetEnvironmentVariable("AZUREAD_NAME"),
                ["preferred_username"] = username,
                ["custom_role"] = Environment.GetEnvironmentVariable("AZUREAD_ROLE"),
                ["tid"] = TenantId,
                ["aud"] = ClientId,
                ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()
            };

            // The ID token is unsigned (alg none, empty signature part), whereas the token MSAL
            // returns is signed by Azure AD.
            return new AuthenticationResult { IdToken = Encode(new { alg = "none", typ = "JWT" }) + "." + Encode(claims) + "." };
        }

        private static string Encode(object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public class AcquireTokenInteractiveParameterBuilder
    {
        private readonly PublicClientApplication _application;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// The parent window, the web view choice, the prompt and the login hint are all ignored. A
        /// forced login or a hinted username therefore changes nothing here, unlike MSAL, where
        /// they shape the sign-in page.
        /// </summary>
        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object parent) => this;

        public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView) => this;

        public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt) => this;

        public AcquireTokenInteractiveParameterBuilder WithLoginHint(string loginHint) => this;

        public Task<AuthenticationResult> ExecuteAsync() => Task.Run(() => _application.SignIn());
    }
}
