/*
 * Contract for the personal sign-in service. It selects a provider by AuthMethod and exposes the
 * resulting session and authorization header data. It also raises events when sign-in starts and
 * when authentication completes with a PersonalAuthResult.
 */
using RensaNor.App.DataModels;

using System;
using System.Threading.Tasks;

namespace RensaNor.App.Services.Auth.Personal
{
    public interface IPersonalAuthService
    {
        bool HasSelectedProvider { get; }
        string AuthHeader { get; }
        PersonalAuthSession Session { get; }
        AuthMethod PersonalAuthMethod { get; set; }
        AuthHeaderData AuthHeaderData { get; }
        bool HasActiveSession { get; }
        bool IsIdentified { get; }
        Task Validate();
        Task<bool> Authenticate(AuthMethod authMethod = AuthMethod.Undefined);
        void Clear();
        event EventHandler<PersonalAuthResult> AuthenticationCompleted;
        event EventHandler SignInStarting;
    }
}
