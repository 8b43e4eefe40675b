/*
 * Declares the Freja calls, where Verify takes the Reference string that Create returned in its
 * response.
 */
using System.Threading.Tasks;
using RensaNor.App.ApiClients.Brarotix.Freja.Features.Create.Output;
using RensaNor.App.ApiClients.Brarotix.Freja.Features.Verify.Output;

namespace RensaNor.App.ApiClients.Brarotix.Freja
{
    public interface IFrejaApiClient
    {
        Task<CreateFrejaOrderResponse> Create();
        Task<VerifyFrejaOrderResponse> Verify(string reference);
    }
}
