/*
 * Author of an identification history entry, as deserialized from the history response:
 * organization, user, role, image, source, and partner organization name and image.
 */
namespace RensaNor.App.ApiClients.Brarotix.Identification.Features.GetHistory.Output
{
    public class Author
    {
        public string OrganizationName { get; set; }
        public string UserName { get; set; }
        public string Role { get; set; }
        public string ImageUrl { get; set; }
        public string Source { get; set; }
        public string PartnerOrganizationName { get; set; }
        public string PartnerImageUrl { get; set; }
    }
}
