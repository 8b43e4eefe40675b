/*
 * Tests the HTTP layer without a network: requests go through the handler chain to a Recorder that
 * keeps the request and answers with a set status and body. Covers the auth header handler, query
 * parameter encoding, the request builder, turning a failed status into an exception, and reading
 * JSON in IdentificationApiClient.
 */
using System.Net;
using System.Net.Http.Headers;
using FenriVel.Extensions;
using RensaNor.App.ApiClients.Brarotix.Identification;
using RensaNor.App.ApiClients.Brarotix.Identification.Features.Send.Input;
using RensaNor.App.ApiClients.HttpMessageHandlers;
using RensaNor.App.DataModels;
using RensaNor.App.Exceptions;
using RensaNor.App.Services.HttpHelper;
using RensaNor.App.Services.UserContext;
using RensaNor.App.Utils;
using Xunit;

namespace RensaNor.App.Tests;

public sealed class HttpRulesTests : IDisposable
{
    private const string UserId = "0f8fad5b-d9cb-469f-a165-70867728950e";
    private readonly FreshDevice _device = new();
    private readonly Recorder _server = new();

    public void Dispose() => _device.Dispose();

    /// <summary>
    /// The end of the handler chain: keeps the request and answers with the set status and body.
    /// </summary>
    private sealed class Recorder : HttpMessageHandler
    {
        /// <summary>
        /// Only the last request is kept; each test sends one.
        /// </summary>
        public HttpRequestMessage Request { get; private set; }
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
        public string Body { get; set; } = "{}";

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            return Task.FromResult(new HttpResponseMessage(Status) { Content = new StringContent(Body) });
        }
    }

    /// <summary>
    /// Gives relative request URIs an absolute base, which HttpClient needs in order to send.
    /// </summary>
    private HttpClient Client(HttpMessageHandler handler) => new(handler) { BaseAddress = new Uri("http://brarotix.test") };

    /// <summary>
    /// Null when the header is absent; Single fails if it was added more than once.
    /// </summary>
    private string Header(string name) => _server.Request.Headers.TryGetValues(name, out var values) ? values.Single() : null;

    /// <summary>
    /// By scheme: basic gets a user id header that is empty when no user is known, and never the
    /// basic token; bankid with a known user and a stored token gets both; bankid with neither gets
    /// neither; a request without Authorization gets neither even when both are known.
    /// </summary>
    [Theory]
    [InlineData("basic", false, true, "", null)]
    [InlineData("bankid", true, true, UserId, "token")]
    [InlineData("bankid", false, false, null, null)]
    [InlineData(null, true, true, null, null)]
    public async Task The_auth_handler_adds_the_user_id_and_basic_token_by_scheme(string scheme, bool userKnown, bool tokenStored, string userIdHeader, string tokenHeader)
    {
        var user = new UserContext();
        if (userKnown) user.UserId = Guid.Parse(UserId);
        if (tokenStored) await user.SetBasicToken("token");
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/x");
        if (scheme != null) request.Headers.Authorization = new AuthenticationHeaderValue(scheme, "reference");

        await Client(new AuthenticationHeaderHandler(user) { InnerHandler = _server }).SendAsync(request);

        Assert.Equal(userIdHeader, Header("brarotix-auth-userid"));
        Assert.Equal(tokenHeader, Header("brarotix-auth-basictoken"));
    }

    /// <summary>
    /// The value is form-encoded, so a space becomes + and &amp;, = and / become %26, %3d and %2f.
    /// The separator is ? unless the URI already has a query, then &amp;. Relative and absolute
    /// URIs both keep their original form.
    /// </summary>
    [Theory]
    [InlineData("/api/x", "/api/x?k=a+b%26c%3d%2f")]
    [InlineData("/api/x?a=1", "/api/x?a=1&k=a+b%26c%3d%2f")]
    [InlineData("http://brarotix.test/api/x", "http://brarotix.test/api/x?k=a+b%26c%3d%2f")]
    public void A_query_parameter_is_appended_with_its_value_encoded(string uri, string expected)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new Uri(uri, UriKind.RelativeOrAbsolute));
        request.AddQueryParam("k", "a b&c=/");
        Assert.Equal(expected, request.RequestUri.OriginalString);
    }

    /// <summary>
    /// Later calls replace earlier ones, so the GET, /a and the text content are gone; JsonContent
    /// keeps the property name as written, Name rather than name.
    /// </summary>
    [Fact]
    public async Task The_request_builder_keeps_the_last_method_uri_and_content_and_sends_json()
    {
        var request = new HttpRequestMessageBuilder()
            .Get().Uri("/a").Content(new StringContent("text"))
            .Post().Uri("/b").JsonContent(new { Name = "Anna" })
            .CreateRequest();

        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("/b", request.RequestUri.OriginalString);
        Assert.Equal("application/json", request.Content.Headers.ContentType.MediaType);
        Assert.Equal("{\"Name\":\"Anna\"}", await request.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// If reads its condition once, when added, and it was false then, so no request gets that
    /// header; IfElse reads it at each CreateRequest, giving if and then else.
    /// </summary>
    [Fact]
    public void If_decides_when_added_and_IfElse_each_time_a_request_is_built()
    {
        var condition = false;
        var builder = new HttpRequestMessageBuilder()
            .If(() => condition, b => b.AddHeader("if", "1"))
            .IfElse(() => condition, b => b.AddHeader("ifelse", "if"), b => b.AddHeader("ifelse", "else"));

        condition = true;
        var first = builder.CreateRequest();
        condition = false;
        var second = builder.CreateRequest();

        Assert.False(first.Headers.Contains("if"));
        Assert.Equal("if", first.Headers.GetValues("ifelse").Single());
        Assert.Equal("else", second.Headers.GetValues("ifelse").Single());
    }

    /// <summary>
    /// Gone is not a success status, so MarkAsOpened throws an HttpResponseException carrying 410;
    /// NoContent is a 2xx success and returns normally.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Gone, true)]
    [InlineData(HttpStatusCode.NoContent, false)]
    public async Task A_non_success_status_becomes_an_exception_with_that_status(HttpStatusCode status, bool throws)
    {
        _server.Status = status;
        var client = new IdentificationApiClient(Client(_server), new HttpHelper());

        var error = await Record.ExceptionAsync(() => client.MarkAsOpened("1", AuthHeaderData.ForBasicAuth("token")));

        Assert.Equal(throws ? status : null, (error as HttpResponseException)?.StatusCode);
        Assert.Equal(throws, error != null);
    }

    /// <summary>
    /// The body uses camelCase names, the enum as alreadySent and the duration as 00:01:30, which
    /// reads as 90 seconds.
    /// </summary>
    [Fact]
    public async Task Responses_are_read_with_camel_case_names_enum_strings_and_time_spans()
    {
        _server.Body = "{\"code\":\"123456\",\"recipients\":[\"0701234567\"],\"expiresIn\":\"00:01:30\",\"status\":\"alreadySent\"}";
        var client = new IdentificationApiClient(Client(_server), new HttpHelper());

        var result = await client.Send("0701234567", null, AuthHeaderData.ForBasicAuth("token"), null);

        Assert.Equal("123456", result.Code);
        Assert.Equal(new[] { "0701234567" }, result.Recipients);
        Assert.Equal(TimeSpan.FromSeconds(90), result.ExpiresIn);
        Assert.Equal(SendStatus.AlreadySent, result.Status);
    }
}
