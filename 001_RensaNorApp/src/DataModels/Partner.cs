/*
 * Partner organization chosen for an organization: its id, name, client id and image URL.
 */
using Newtonsoft.Json;
using RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output;
using System;

namespace RensaNor.App.DataModels
{
    public class Partner
    {
        public Guid OrganizationId { get; set; }
        public string Name { get; set; }
        public string ClintId { get; set; }
        public string ImageUrl { get; set; }
    }
}
