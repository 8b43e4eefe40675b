/*
 * Organization the user signs in with, holding its identity, authentication type, Azure AD
 * settings and a list of partner ids kept free of duplicates by MergePartners.
 */
using Newtonsoft.Json;
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.Services.Auth.Organization.AzureAd;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RensaNor.App.DataModels
{
    public class Organization
    {
        public string Name { get; set; }
        public string UserName { get; set; }
        public Guid Id { get; set; }
        public string ImageUrl { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
        public List<Guid> PartnerIds { get; set; } = new List<Guid>();
        public AuthSettingsAzureAd AuthSettingsAzureAd { get; set; }

        /// <summary>
        /// Appends only ids not already present. Merging [a, b] into [b, c] gives [b, c, a]. A null
        /// partnerIds argument throws when the loop starts.
        /// </summary>
        public void MergePartners(List<Guid> partnerIds)
        {
            foreach (var partnerId in partnerIds)
            {
                if (!PartnerIds.Any(n => n == partnerId))
                {
                    PartnerIds.Add(partnerId);
                }
            }
        }

        public bool HasPartner(Guid partnerOrganizationId)
        {
            return PartnerIds.Any(n => n == partnerOrganizationId);
        }

        /// <summary>
        /// Left out when Newtonsoft.Json serializes this object, so it stays null after
        /// deserializing.
        /// </summary>
        [JsonIgnore]
        public Partner SelectedPartner { get; set; }
    }
}
