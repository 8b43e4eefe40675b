/*
 * Fetches an organization's authentication configuration by identifier through the shared send
 * path and deserializes it into AuthSettings.
 */
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.Organization.Features.GetConfiguration.Output;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;
using System.Net.Http;
using System.Threading.Tasks;

namespace RensaNor.App.ApiClients.Brarotix.Organization
{
    public class OrganizationApiClient : ApiClientBase, IOrganizationApiClient
    {
        public OrganizationApiClient(HttpClient httpClient, IHttpHelper httpHelper)
            : base(httpClient, httpHelper) { }

        /// <summary>
        /// No Authorization header is set here. The identifier becomes the middle path segment, so
        /// "acme" yields /api/organizations/acme/configuration.
        /// </summary>
        public Task<AuthSettings> GetConfiguration(string identifier)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri("/api/organizations/" + identifier + "/configuration")
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");

            return SendAsync<AuthSettings>(request);
        }
    }
}
