/*
 * Result of listing identifications: one current identification plus counts of active
 * identifications and unread history entries.
 */
namespace RensaNor.App.ApiClients.Brarotix.Identification.Features.Get.Output
{
    public class Response
    {
        public Services.Session.Identification Identification { get; set; }
        public int ActiveIdentificationCount { get; set; }
        public int UnreadIdentificationHistoryCount { get; set; }
    }
}
