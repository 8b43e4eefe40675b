/*
 * Feature toggle state as returned by the toggles endpoint.
 */
namespace RensaNor.App.ApiClients.Brarotix.Toggles.Features.Get.Output
{
    public class Toggle
    {
        public bool Enabled { get; set; }
    }
}
