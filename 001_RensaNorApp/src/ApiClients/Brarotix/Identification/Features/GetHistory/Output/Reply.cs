/*
 * A reply on an identification history entry, as deserialized from the API: when it was made
 * (nullable), its source, and the replying user, organization and partner details.
 */
using System;

namespace RensaNor.App.ApiClients.Brarotix.Identification.Features.GetHistory.Output
{
    public class Reply
    {
        public DateTimeOffset? Replied { get; set; }
        public string Source { get; set; }
        public string OrganizationName { get; set; }
        public string PartnerOrganizationName { get; set; }
        public string PartnerImageUrl { get; set; }
        public string UserName { get; set; }
        public string Role { get; set; }
        public string ImageUrl { get; set; }
    }
}
