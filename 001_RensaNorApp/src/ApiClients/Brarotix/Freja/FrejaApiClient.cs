/*
 * Starts and checks Freja orders in the same shape as the BankId client. Create posts to
 * /api/freja/order, and Verify puts to that path plus the reference Create returned. Both add the
 * api-version query parameter before handing the request to the inherited SendAsync.
 */
using System.Net.Http;
using System.Threading.Tasks;
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.Freja.Features.Create.Output;
using RensaNor.App.ApiClients.Brarotix.Freja.Features.Verify.Output;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;

namespace RensaNor.App.ApiClients.Brarotix.Freja
{
    public class FrejaApiClient : ApiClientBase, IFrejaApiClient
    {


        public FrejaApiClient(HttpClient httpClient, IHttpHelper httpHelper) : base(httpClient, httpHelper)
        {

        }

        public Task<CreateFrejaOrderResponse> Create()
        {
            var request = new HttpRequestMessageBuilder()
               .Method(HttpMethod.Post)
               .Uri("/api/freja/order")
               .CreateRequest();

            // Keep this value in step with the one in Verify.
            request.AddQueryParam("api-version", "20210416");

            return SendAsync<CreateFrejaOrderResponse>(request);
        }

        public Task<VerifyFrejaOrderResponse> Verify(string reference)
        {
            var request = new HttpRequestMessageBuilder()
               .Method(HttpMethod.Put)
               .Uri($"/api/freja/order/{reference}")
               .CreateRequest();

            request.AddQueryParam("api-version", "20210416");

            return SendAsync<VerifyFrejaOrderResponse>(request);
        }
    }
}
