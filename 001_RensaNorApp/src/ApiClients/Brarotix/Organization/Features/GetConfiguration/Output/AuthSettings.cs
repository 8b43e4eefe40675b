/*
 * Organization configuration as returned by the configuration endpoint: display name, id, image
 * and authentication schemes.
 */
using System;

namespace RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output
{
    public class AuthSettings
    {
        public string Name { get; set; }
        public Guid OrganizationId { get; set; }
        public string ImageUrl { get; set; }
        public AuthenticationSchemas AuthenticationSchemes { get; set; }
    }
}
