/*
 * Adds user-identity headers to outgoing requests that already carry an Authorization header, then
 * passes them down the handler chain. The scheme decides which headers go out, and requests
 * without Authorization pass through untouched.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Handyman.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using RensaNor.App.Services.UserContext;

namespace RensaNor.App.ApiClients.HttpMessageHandlers
{
    [Service(typeof(AuthenticationHeaderHandler), ServiceLifetime.Transient)]
    public class AuthenticationHeaderHandler : DelegatingHandler
    {
        private readonly IUserContext _userContext;

        public AuthenticationHeaderHandler(IUserContext userContext)
        {
            _userContext = userContext;
        }

        /// <summary>
        /// Gives an empty string when the user context has no UserId, so the Basic path still sends
        /// the header.
        /// </summary>
        private string _userIdOrEmpty => _userContext.UserId.HasValue ? _userContext.UserId.Value.ToString() : string.Empty;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Headers.Authorization != null)
            {
                if (request.Headers.Authorization.Scheme == AuthHeaders.Basic)
                {
                    request.Headers.TryAddWithoutValidation("brarotix-auth-userid", _userIdOrEmpty);
                }
                else
                {
                    // For any scheme other than Basic, the user id and the basic token are each
                    // added only when present, so a missing value leaves its header out instead of
                    // sending it empty.
                    var basicToken = await _userContext.GetBasicToken();

                    if (_userContext.UserId.HasValue)
                    {
                        request.Headers.TryAddWithoutValidation("brarotix-auth-userid", _userIdOrEmpty);
                    }

                    if (basicToken.HasValue())
                    {
                        request.Headers.TryAddWithoutValidation("brarotix-auth-basictoken", basicToken);
                    }
                }
            }

            var response = await base.SendAsync(request, cancellationToken);

            return response;
        }
    }
}
