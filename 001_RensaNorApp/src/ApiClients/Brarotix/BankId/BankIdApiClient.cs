/*
 * Starts and checks BankId orders against relative paths under /api/bankid/order. Each request
 * gets the same api-version query value and is handed to the inherited SendAsync, typed to its
 * response. Create comes first, and the Reference it returns is what Verify puts in the path.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.BankId.Features.Create.Output;
using RensaNor.App.ApiClients.Brarotix.BankId.Features.Verify.Output;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;

namespace RensaNor.App.ApiClients.Brarotix.BankId
{
    public class BankIdApiClient : ApiClientBase, IBankIdApiClient
    {


        public BankIdApiClient(HttpClient httpClient, IHttpHelper httpHelper) : base(httpClient, httpHelper)
        {

        }

        public Task<CreateBankIdOrderResponse> Create()
        {
            var request = new HttpRequestMessageBuilder()
               .Method(HttpMethod.Post)
               .Uri("/api/bankid/order")
               .CreateRequest();

            // Verify sets the same version value, so change the two together.
            request.AddQueryParam("api-version", "20210416");

            return SendAsync<CreateBankIdOrderResponse>(request);
        }

        public Task<VerifyBankIdOrderResponse> Verify(string reference)
        {
            // Uses PUT on the order path, with the reference interpolated exactly as given.
            var request = new HttpRequestMessageBuilder()
               .Method(HttpMethod.Put)
               .Uri($"/api/bankid/order/{reference}")
               .CreateRequest();

            request.AddQueryParam("api-version", "20210416");

            return SendAsync<VerifyBankIdOrderResponse>(request);
        }
    }
}
