/*
 * Holds the tenant and client identifiers used to build Azure AD sign-in clients.
 */
namespace RensaNor.App.Services.Auth.Organization.AzureAd
{
    public class AuthSettingsAzureAd
    {
        public string TenantId { get; set; }

        public string ClientId { get; set; }
    }
}
