/*
 * Sets User-Agent from Xamarin.Essentials DeviceInfo as manufacturer, model, platform and version
 * separated by spaces, rebuilt on each send. TryAddWithoutValidation skips header grammar parsing,
 * so the free-form string is added as it stands.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;

namespace RensaNor.App.ApiClients.HttpMessageHandlers
{
    [Service(typeof(UserAgentHeaderHandler), ServiceLifetime.Transient)]
    public class UserAgentHeaderHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var userAgent = $"{DeviceInfo.Manufacturer} {DeviceInfo.Model} {DeviceInfo.Platform} {DeviceInfo.VersionString}";
            request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
