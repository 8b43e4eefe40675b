/*
 * Base class for the API clients: it holds one shared HttpClient and IHttpHelper. It sends a
 * request and turns any non-success status into HttpResponseException. The generic overload then
 * hands the response body to the helper to deserialize.
 */
using System.Net.Http;
using System.Threading.Tasks;
using RensaNor.App.Exceptions;
using RensaNor.App.Services.HttpHelper;

namespace RensaNor.App.ApiClients.Brarotix
{
    public class ApiClientBase
    {
        protected readonly HttpClient _httpClient;
        protected readonly IHttpHelper _httpHelper;

        public ApiClientBase(HttpClient httpClient, IHttpHelper httpHelper)
        {
            _httpClient = httpClient;
            _httpHelper = httpHelper;
        }

        protected async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            var response = await SendAsync(request);
            return await _httpHelper.GetContent<T>(response.Content);
        }

        protected async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            var response = await _httpClient.SendAsync(request);

            // Failed responses never reach callers as values; callers see only the thrown status
            // code.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpResponseException(response.StatusCode);
            }

            return response;
        }
    }
}
