/*
 * Holds a history event's author and derives display text with fallbacks for missing values.
 */
using RensaNor.App.Extensions;

namespace RensaNor.App.UI.Events.DataModel
{
    public class Creator
    {
        public string Name { get; set; }
        public string OrganizationName { get; set; }
        public string Role { get; set; }
        public string ImageUrl { get; set; }
        public string Source { get; set; }

        public string NameOrRole => Name.HasValue() ? Name.IsSwedishMobilePhoneNumber() ? Name.ToFormattedPhone() : Name : Role;
        /// <summary>
        /// Role "Chef" with organization "X" gives "Chef, X"; a role without an organization falls
        /// back to the resource text.
        /// </summary>
        public string OrganizationAndRole => Role.HasValue() && OrganizationName.HasValue() ? $"{Role}, {OrganizationName}" : OrganizationName.HasValue() ? OrganizationName : AppResources.EIdentification;
    }
}
