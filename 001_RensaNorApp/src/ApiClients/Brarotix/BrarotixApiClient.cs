/*
 * Groups the area-specific clients behind one object. Each property builds a new client on every
 * access from the same HttpClient and IHttpHelper this instance received. All of them therefore
 * share its base address, default headers and handler pipeline.
 */
using RensaNor.App.ApiClients.Brarotix.BankId;
using RensaNor.App.ApiClients.Brarotix.Freja;
using RensaNor.App.ApiClients.Brarotix.Identification;
using RensaNor.App.ApiClients.Brarotix.PhoneNumber;
using RensaNor.App.ApiClients.Brarotix.Toggles;
using RensaNor.App.ApiClients.Brarotix.User;
using RensaNor.App.Services.HttpHelper;
using System.Net.Http;
using RensaNor.App.ApiClients.Brarotix.Organization;

namespace RensaNor.App.ApiClients.Brarotix
{
    public class BrarotixApiClient : ApiClientBase, IBrarotixApiClient
    {
        public BrarotixApiClient(HttpClient httpClient, IHttpHelper httpHelper)
            : base(httpClient, httpHelper) { }

        /// <summary>
        /// Each getter allocates again, so calling client.User.A() and then client.User.B() uses
        /// two separate objects over one HttpClient.
        /// </summary>
        public IPhoneNumberApiClient PhoneNumber => new PhoneNumberApiClient(_httpClient, _httpHelper);
        public IUserApiClient User => new UserApiClient(_httpClient, _httpHelper);
        public IBankIdApiClient BankId => new BankIdApiClient(_httpClient, _httpHelper);
        public IFrejaApiClient Freja => new FrejaApiClient(_httpClient, _httpHelper);
        public IOrganizationApiClient Organization => new OrganizationApiClient(_httpClient, _httpHelper); 
        public IIdentificationApiClient Identification => new IdentificationApiClient(_httpClient, _httpHelper);
        public ITogglesApiClient TogglesApiClient => new TogglesApiClient(_httpClient, _httpHelper);
    }
}
