/*
 * Registers, unregisters and checks users against the users endpoint. Both register calls PUT the
 * device handle with a push type chosen from the runtime platform. They differ only in
 * authorization: one uses an "sms" scheme built from phone number and token, the other the shared
 * AuthHeaderData. Results and failures pass through the base send, which throws on non-success.
 */
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.User.Features.Register.Output;
using RensaNor.App.DataModels;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Utils;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;  

namespace RensaNor.App.ApiClients.Brarotix.User
{
    public class UserApiClient : ApiClientBase, IUserApiClient
    {
        public UserApiClient(HttpClient httpClient, IHttpHelper httpHelper)
            : base(httpClient, httpHelper)
        {
        }

        public Task<RegisterUserResult> RegisterUserWithSms(string phoneNumber, string deviceHandle, string smsToken)
        {
            // iOS devices are marked "apns"; every other platform gets "fcm".
            var data = new { deviceHandle = deviceHandle, deviceType = Device.RuntimePlatform == "iOS" ? "apns" : "fcm" };

            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Put)
                .Uri("/api/users")
                .JsonContent(data)
                .CreateRequest();
            // The parameter joins phone and token with a colon, so phone "P" and token "T" give
            // the header "sms P:T".
            request.Headers.Authorization = new AuthenticationHeaderValue("sms", $"{phoneNumber}:{smsToken}");
            request.AddQueryParam("api-version", "20210416");

            return SendAsync<RegisterUserResult>(request);
        }

        public Task<RegisterUserResult> RegisterUser(string deviceHandle, AuthHeaderData authHeaderData)
        {
            var data = new { deviceHandle = deviceHandle, deviceType = Device.RuntimePlatform == "iOS" ? "apns" : "fcm" };

            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Put)
                .Uri("/api/users")
                .JsonContent(data)
                .CreateRequest();
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);
            request.AddQueryParam("api-version", "20210416");

            return SendAsync<RegisterUserResult>(request);
        }

        public Task Unregister(AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Delete)
                .Uri("/api/users")
                .CreateRequest();
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);
            request.AddQueryParam("api-version", "20210416");
            return SendAsync(request);
        }

        /// <summary>
        /// Because SendAsync throws on non-success, this returns true for 200 and false only for
        /// other success codes such as 204. A 404 throws instead of returning false.
        /// </summary>
        public async Task<bool> IsRegistered(string identifier, AuthHeaderData authHeaderData)
        {
            var request = new HttpRequestMessageBuilder()
                .Method(HttpMethod.Get)
                .Uri("/api/users")
                .CreateRequest();
            request.Headers.Authorization = _httpHelper.CreateAuthenticationHeaderValue(authHeaderData);
            request.AddQueryParam("identifier", identifier);
            request.AddQueryParam("api-version", "20210416");

            var response = await SendAsync(request);
            return response.StatusCode == HttpStatusCode.OK;
        }
    }
}
