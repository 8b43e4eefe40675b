/*
 * Holds a history event's reply, with Creator's organization-and-role fallback and a name
 * reformatted when it is a Swedish mobile number.
 */
using System;
using RensaNor.App.Extensions;

namespace RensaNor.App.UI.Events.DataModel
{
    public class Reply
    {
        public DateTimeOffset? Replied { get; set; }
        public string Name { get; set; }
        public string Source { get; set; }
        public string OrganizationName { get; set; }
        public string PartnerOrganizationName { get; set; }
        public string PartnerImageUrl { get; set; }
        public string Role { get; set; }
        public string ImageUrl { get; set; }  
        /// <summary>
        /// A null name is read as a session-code reply; the page model then flags a manual code.
        /// </summary>
        public bool IsSessionCodeUsed => Name == null;

        public string OrganizationAndRole => Role.HasValue() && OrganizationName.HasValue() ? $"{Role}, {OrganizationName}" : OrganizationName.HasValue() ? OrganizationName : AppResources.EIdentification;
        public string FormattedName => Name.IsSwedishMobilePhoneNumber() ? Name.ToFormattedPhone() : Name;
    }
}
