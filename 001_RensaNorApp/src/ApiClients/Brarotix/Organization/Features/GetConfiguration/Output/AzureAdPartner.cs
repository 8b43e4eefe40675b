/*
 * Partner organization attached to Azure AD settings: its id, name, client id and image URL.
 */
using System;

namespace RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output
{
    public class AzureAdPartner
    {
        public Guid OrganizationId { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ImageUrl { get; set; }
    }
}
