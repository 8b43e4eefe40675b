/*
 * Contract for Azure AD sign-in and sign-out, each keyed by a client id and tenant id; sign-in
 * also takes a login hint.
 */
using Microsoft.Identity.Client;

using System.Security.Claims;
using System.Threading.Tasks;

namespace RensaNor.App.Services.Auth.Organization.AzureAd
{
    public interface IAzureAdService
    {
        Task<AzureAdSignInResult> SignInAsync(string clientId, string tenantId, string loginHint);
        Task SignOutAsync(string clientId, string tenantId);
    }
}
