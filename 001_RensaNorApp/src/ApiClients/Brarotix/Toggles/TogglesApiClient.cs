/*
 * Reads one feature toggle by name without setting an Authorization header.
 */
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.Toggles.Features.Get.Output;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;
using System.Net.Http;
using System.Threading.Tasks;

namespace RensaNor.App.ApiClients.Brarotix.Toggles
{
    public class TogglesApiClient : ApiClientBase, ITogglesApiClient
    {
        public TogglesApiClient(HttpClient httpClient, IHttpHelper httpHelper)
           : base(httpClient, httpHelper) { }

        /// <summary>
        /// The toggle name becomes the last path segment; any non-success answer surfaces as
        /// HttpResponseException instead of a Toggle.
        /// </summary>
        public Task<Toggle> GetToggle(string toggleName)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri("/api/toggles/" + toggleName)
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");

            return SendAsync<Toggle>(request);
        }
    }
}
