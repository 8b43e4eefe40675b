/*
 * Wrapper for an organization's authentication schemes, with Azure AD as its only member.
 */
namespace RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output
{
    public class AuthenticationSchemas
    {
        public AuthSettingsAzureAd AzureAd { get; set; }
    }
}
