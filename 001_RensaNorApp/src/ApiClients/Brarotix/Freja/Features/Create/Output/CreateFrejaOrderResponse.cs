/*
 * Holds the Reference returned when a Freja order is created.
 */
namespace RensaNor.App.ApiClients.Brarotix.Freja.Features.Create.Output
{
    public class CreateFrejaOrderResponse
    {
        public string Reference { get; set; }
    }
}
