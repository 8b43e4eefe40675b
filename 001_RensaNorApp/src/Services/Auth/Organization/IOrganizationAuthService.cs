/*
 * Declares the organization sign-in contract and the status and authentication-type enums that go
 * with it. Sign-in takes either an Organization record, whose default is null, or explicit client,
 * tenant and login-hint values. AuthToken, TokenValidToUtc and LoginExpired expose the current
 * token state.
 */
using RensaNor.App.DataModels;
using System;
using System.Threading.Tasks;

namespace RensaNor.App.Services.Auth.Organization
{
    public interface IOrganizationAuthService
    {
        Task<SignInResult> SignInAsync(DataModels.Organization organization = null);
        Task<SignInResult> SignInAsync(string clientId, string tenantId, string loginHint);
        event EventHandler SignInStarting;
        DateTime? TokenValidToUtc { get; }
        bool LoginExpired { get; }
        string AuthToken { get; }
        void ClearAuth();
        Task<SignInResult> SignInWithLastUsedOrganizationAsync();
    }

    /// <summary>
    /// The explicit numbers stay fixed if the values are stored or compared as integers. Zero is
    /// the default of an unset field, so such a field reads as Unknown.
    /// </summary>
    public enum SignInStatus
    {
        Unknown             = 0,
        Success             = 1,
        Canceled            = 2,
        AccessDenied        = 3,
        Failed              = 4
    }
    
    public enum AuthenticationType
    {
        Unknown     = 0,
        AzureAd     = 1
    }

}
