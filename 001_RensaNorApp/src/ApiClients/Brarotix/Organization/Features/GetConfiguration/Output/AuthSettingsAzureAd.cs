/*
 * Azure AD settings within an organization's schemes: tenant, client id and a partner.
 */
namespace RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output
{
    public class AuthSettingsAzureAd
    {
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public AzureAdPartner Partner { get; set; }
    }
}
