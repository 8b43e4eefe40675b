/*
 * Calls the identifications endpoints: fetch one by session code, list with counts, reply, send a
 * new one, page through history, and mark a history event as opened. Each method builds a request
 * with HttpRequestMessageBuilder and sets the Authorization header from AuthHeaderData through the
 * helper. It adds an api-version query parameter and passes the request to the base send, which
 * throws HttpResponseException on any non-success status. The history listing uses a different
 * api-version from the other calls.
 */
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.Identification.Features.Get.Output;
using RensaNor.App.ApiClients.Brarotix.Identification.Features.Send.Input;
using RensaNor.App.DataModels;
using RensaNor.App.Extensions;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RensaNor.App.ApiClients.Brarotix.Identification
{
    public class IdentificationApiClient : ApiClientBase, IIdentificationApiClient
    {
        public IdentificationApiClient(HttpClient httpClient, IHttpHelper httpHelper)
            : base(httpClient, httpHelper) { }

        /// <summary>
        /// The sessionCode becomes the last path segment as given, and the body is deserialized as
        /// the session Identification.
        /// </summary>
        public async Task<Services.Session.Identification> GetByCode(string sessionCode, AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri("/api/identifications/" + sessionCode)
                .CreateRequest();
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);
            request.AddQueryParam("api-version", "20210416");

            return await SendAsync<Services.Session.Identification>(request);
        }

        public async Task<Response> Get(AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri("/api/identifications")
                .CreateRequest();
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);
            request.AddQueryParam("api-version", "20210416");
            // Asks the server to fill UnreadIdentificationHistoryCount in the returned Response.
            request.AddQueryParam("includeUnreadHistoryCount", "true");

            var response = await SendAsync<Response>(request);

            return response;
        }

        /// <summary>
        /// Posts with no body to the session's replies collection; the task faults with
        /// HttpResponseException unless the server answers with success.
        /// </summary>
        public Task Reply(string sessionCode, AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Post)
                .Uri("/api/identifications/" + sessionCode + "/replies")
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);

            return SendAsync(request);
        }

        public Task<SendResult> Send(string phoneNumber, TimeSpan? pushDelay, AuthHeaderData authHeaderData, Guid? partnerId)
        {
            // A null, empty or whitespace phoneNumber sends Identifiers as null instead of a
            // one-item list: "abc" gives ["abc"], but " " gives null.
            var data = new
            {
                Identifiers = phoneNumber.HasValue() ? new List<string> { phoneNumber } : null,
                PushDelay = pushDelay
            };

            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Post)
                .Uri("/api/identifications")
                .JsonContent(data)
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);

            // The partner id travels in a custom header added without validation, as the Guid's
            // default text. With no partnerId the header is left out entirely.
            if (partnerId.HasValue)
            {
                request.Headers.TryAddWithoutValidation("brarotix-auth-partnerid", partnerId.Value.ToString());
            }

            return SendAsync<SendResult>(request);
        }

        /// <summary>
        /// Skip and take are sent as decimal text, so take 20 with skip 40 puts skip=40 and take=20
        /// on the query.
        /// </summary>
        public Task<IEnumerable<Features.GetHistory.Output.Response>> GetHistory(int take, int skip, AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri("/api/identifications/history")
                .CreateRequest();
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);
            // This endpoint alone uses a different api-version from the rest of this client.
            request.AddQueryParam("api-version", "20231016");
            request.AddQueryParam("skip", skip.ToString());
            request.AddQueryParam("take", take.ToString());
            return SendAsync<IEnumerable<Features.GetHistory.Output.Response>>(request);
        }

        /// <summary>
        /// A PUT with no body, addressed by the history event id in the path.
        /// </summary>
        public Task MarkAsOpened(string historyEventId, AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Put)
                .Uri("/api/identifications/history/" + historyEventId)
                .CreateRequest();
            request.AddQueryParam("api-version", "20210416");
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);

            return SendAsync(request);
        }
    }
}
