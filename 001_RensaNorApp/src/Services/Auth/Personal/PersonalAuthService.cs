/*
 * Drives personal identification across the BankID and Freja providers and holds the resulting
 * session. Authenticate picks a provider from the argument, the saved preference or the selection
 * popup. It clears the session, marks a validation as pending, fires SignInStarting and starts
 * that provider. Validate consumes the pending mark and asks the same provider to verify. On
 * success it saves the method and identified flag and opens a session that ends at now plus the
 * returned time to live. AuthenticationCompleted fires for success and failure alike. The method
 * and identified flag persist in Preferences, while the session and pending state live only in
 * memory.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.DataModels;
using RensaNor.App.Services.Navigation;
using RensaNor.App.UI.Views.Popups.SelectAuth;
using Xamarin.Essentials;

namespace RensaNor.App.Services.Auth.Personal
{
    [ServiceAttribute(typeof(IPersonalAuthService), ServiceLifetime.Singleton)]
    public class PersonalAuthService : IPersonalAuthService
    {
        private readonly IPersonalAuthProvider _bankIdAuthProvider;
        private readonly IPersonalAuthProvider _frejaAuthProvider;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Set by Authenticate and cleared by the next Validate or by Clear, so Validate acts only
        /// after an authentication was started.
        /// </summary>
        private bool _waitingForValidation;
        /// <summary>
        /// Method of the provider that was started. It is kept apart from the saved preference,
        /// which changes only after a successful validation.
        /// </summary>
        private AuthMethod _authMethodToUseInValidation;

        public bool HasSelectedProvider => PersonalAuthMethod != AuthMethod.Undefined;

        public PersonalAuthSession Session { get; private set; }

        /// <summary>
        /// An expired session object stays in place until the next Authenticate or Clear, but no
        /// longer counts as active.
        /// </summary>
        public bool HasActiveSession =>
            Session != null && Session.ValidTo > DateTimeOffset.Now;

        public PersonalAuthService(
            IBankIdAuthProvider bankIdAuthProvider,
            IFrejaAuthProvider frejaAuthProvider,
            INavigationService navigationService)
        {
            _bankIdAuthProvider = bankIdAuthProvider;
            _frejaAuthProvider = frejaAuthProvider;
            _navigationService = navigationService;
        }

        private async Task<AuthMethod> SelectAuthenticationMethod()
        {
            var popupResult = await _navigationService
                .ShowPopupAsync<SelectAuthenticationResult>(new SelectAuthPopup(false, true));

            // A dismissed popup gives Undefined, which leads Authenticate to return false.
            return popupResult?.AuthenticationMethod ?? AuthMethod.Undefined;
        }

        public AuthMethod PersonalAuthMethod
        {
            // Stored as an int under the PersonalAuthMethod key; it reads Undefined when never set
            // or after Clear.
            get => (AuthMethod)Preferences.Get("PersonalAuthMethod", (int)AuthMethod.Undefined);
            set => Preferences.Set("PersonalAuthMethod", (int)value);
        }

        /// <summary>
        /// Header scheme for the saved method, or empty when no method is saved.
        /// </summary>
        public string AuthHeader
        {
            get
            {
                if (PersonalAuthMethod == AuthMethod.BankId)
                {
                    return AuthHeaders.BankId;
                }

                if (PersonalAuthMethod == AuthMethod.Freja)
                {
                    return AuthHeaders.Freja;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Reads Session.ReferenceId directly, so it needs a session to exist.
        /// </summary>
        public AuthHeaderData AuthHeaderData => new AuthHeaderData(AuthHeader, Session.ReferenceId);

        public bool IsIdentified
        {
            get => Preferences.Get("IsIdentified", false);
            set => Preferences.Set("IsIdentified", value);
        }

        public event EventHandler<PersonalAuthResult> AuthenticationCompleted;
        public event EventHandler SignInStarting;

        public async Task<bool> Authenticate(AuthMethod authMethod = AuthMethod.Undefined)
        {
            IPersonalAuthProvider usedAuthProvider = null;
            // An explicit method skips both the saved preference and the popup.
            if (authMethod != AuthMethod.Undefined)
            {
                usedAuthProvider = GetProviderByAuthMethod(authMethod);
            }
            else
            {
                usedAuthProvider = await GetProvider();
            }

            if (usedAuthProvider == null)
            {
                return false;
            }

            // The old session is dropped before the provider opens its app, so HasActiveSession
            // stays false until validation succeeds.
            Session = null;
            _waitingForValidation = true;
            _authMethodToUseInValidation = usedAuthProvider.AuthMethod;
            SignInStarting?.Invoke(this, EventArgs.Empty);
            await usedAuthProvider.Authenticate();
            return true;
        }

        public async Task Validate()
        {
            // Calls with nothing pending return without contacting any provider.
            if (!_waitingForValidation || _authMethodToUseInValidation == AuthMethod.Undefined)
            {
                return;
            }

            // The mark is consumed before the await, so a second Validate during verification
            // returns at once.
            _waitingForValidation = false;
            var authProvider = GetProviderByAuthMethod(_authMethodToUseInValidation);
            if (authProvider == null)
            {
                return;
            }
            var validationResult = await authProvider.Validate();
            if (validationResult.IsValidated)
            {
                PersonalAuthMethod = _authMethodToUseInValidation;
                IsIdentified = true;

                // Example: a 30-minute time to live returned at 10:00 gives a ValidTo of 10:30 in
                // the local offset.
                Session = new PersonalAuthSession
                {
                    ReferenceId = validationResult.ReferenceId,
                    UserName = validationResult.Name,
                    ValidTo = DateTimeOffset.Now + validationResult.TimeToLive
                };
            }

            // Subscribers tell outcomes apart by IsValidated, UserCanceled, IsUnderAge and
            // Exception.
            AuthenticationCompleted?.Invoke(this, validationResult);
        }

        private async Task<IPersonalAuthProvider> GetProvider()
        {
            var authMethod = PersonalAuthMethod;
            if (authMethod == AuthMethod.Undefined)
            {
                authMethod = await SelectAuthenticationMethod();
            }

            return GetProviderByAuthMethod(authMethod);
        }

        /// <summary>
        /// Any method other than BankId or Freja gives null, which callers treat as no provider.
        /// </summary>
        private IPersonalAuthProvider GetProviderByAuthMethod(AuthMethod authMethod)
        {
            if (authMethod == AuthMethod.BankId)
            {
                return _bankIdAuthProvider;
            }

            if (authMethod == AuthMethod.Freja)
            {
                return _frejaAuthProvider;
            }

            return null;
        }

        /// <summary>
        /// Resets both the persisted preferences and the in-memory state, so the next Authenticate
        /// without an argument shows the popup again.
        /// </summary>
        public void Clear()
        {
            IsIdentified = false;
            
            PersonalAuthMethod = AuthMethod.Undefined;
            Session = null;
            _waitingForValidation = false;
            _authMethodToUseInValidation = AuthMethod.Undefined;
        }
    }

    public class PersonalAuthResult
    {
        public bool IsValidated { get; set; }

        public bool UserCanceled { get; set; }

        public bool IsUnderAge { get; set; }

        public string ReferenceId { get; set; }

        public Exception Exception { get; set; }

        public string Name { get; set; }

        public AuthMethod AuthMethod { get; set; }

        public TimeSpan TimeToLive { get; set; }
    }

    public class PersonalAuthSession
    {
        public string ReferenceId { get; set; }

        public string UserName { get; set; }

        public DateTimeOffset ValidTo { get; set; }
    }
}
