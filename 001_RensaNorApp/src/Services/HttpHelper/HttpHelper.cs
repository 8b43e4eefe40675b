/*
 * Shares one Newtonsoft.Json configuration for reading HTTP response bodies and builds
 * authorization headers. Bodies are read as strings and deserialized with camel-case property
 * names, UTC dates, string enums and ignored nulls. The header uses the auth scheme as its scheme
 * and the session reference as its parameter.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using RensaNor.App.Constants;
using RensaNor.App.DataModels;

namespace RensaNor.App.Services.HttpHelper
{
    [ServiceAttribute(typeof(IHttpHelper), ServiceLifetime.Singleton)]
    public class HttpHelper : IHttpHelper
    {
        /// <summary>
        /// Built once in the constructor and reused for every deserialization.
        /// </summary>
        protected readonly JsonSerializerSettings _serializerSettings;

        public HttpHelper()
        {
            _serializerSettings = CreateSerializerSettings();
        }

        private JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                Converters =
                {
                    new StringEnumConverter()
                }
            };
        }

        public async Task<T> GetContent<T>(HttpContent content)
        {
            var result = await content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(result, _serializerSettings);
        }

        public AuthenticationHeaderValue CreateAuthenticationHeaderValue(AuthHeaderData authHeaderData)
        {
            // Example: scheme S and reference R produce the header value "S R".
            return new AuthenticationHeaderValue(authHeaderData.AuthHeader, authHeaderData.Reference);
        }
    }
}
