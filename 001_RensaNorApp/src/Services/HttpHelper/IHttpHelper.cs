/*
 * HTTP helpers that turn HttpContent into a typed object and build an authentication header value
 * from stored auth data.
 */
using RensaNor.App.DataModels;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RensaNor.App.Services.HttpHelper
{
    public interface IHttpHelper
    {
        Task<T> GetContent<T>(HttpContent content);

        AuthenticationHeaderValue CreateAuthenticationHeaderValue(AuthHeaderData authHeaderData);
    }
}
