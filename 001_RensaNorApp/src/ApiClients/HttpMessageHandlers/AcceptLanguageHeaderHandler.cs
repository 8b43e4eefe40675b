/*
 * Adds an Accept-Language header with the two-letter language of the current UI culture, read on
 * every send, so a culture such as sv-SE sends sv. The handler is registered as transient, so each
 * resolve yields a new instance.
 */
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace RensaNor.App.ApiClients.HttpMessageHandlers
{
    [Service(typeof(AcceptLanguageHeaderHandler), ServiceLifetime.Transient)]
    public class AcceptLanguageHeaderHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.TryAddWithoutValidation("Accept-Language", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
