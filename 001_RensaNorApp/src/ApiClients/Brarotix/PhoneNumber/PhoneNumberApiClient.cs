/*
 * Runs a two-step check of a phone number. CreateVerification starts it and returns a token.
 * VerifyOtp sends the received code back under that token. Neither request sets an Authorization
 * header.
 */
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.PhoneNumber.Features.CreateVerification.Output;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;
using System.Net.Http;
using System.Threading.Tasks;

namespace RensaNor.App.ApiClients.Brarotix.PhoneNumber
{
    public class PhoneNumberApiClient : ApiClientBase, IPhoneNumberApiClient
    {
        public PhoneNumberApiClient(HttpClient httpClient, IHttpHelper httpHelper)
           : base(httpClient, httpHelper) { }

        /// <summary>
        /// The body is read into Result, and only its Token is handed back.
        /// </summary>
        public async Task<string> CreateVerification(string phoneNumber)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Post)
                .Uri("/api/phoneNumbers/" + phoneNumber + "/verifications")
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");

            var result = await SendAsync<Result>(request);
            return result.Token;
        }

        /// <summary>
        /// The smsToken from CreateVerification names the verification in the path, and the code
        /// goes in a JSON body as {code}.
        /// </summary>
        public Task VerifyOtp(string phoneNumber, string code, string smsToken)
        {
            var data = new { code = code };

            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Put)
                .Uri("/api/phoneNumbers/" + phoneNumber + "/verifications/" + smsToken)
                .JsonContent(data)
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");

            return SendAsync(request);
        }
    }
}
