/*
 * Checks the sign-in rules of both auth services. OrganizationAuthService runs with the real
 * AzureAdService, and with a short-lived IAzureAdService, to show when an Azure AD sign-in is
 * reused, redone or counted as expired. PersonalAuthService runs with one test provider class
 * playing both BankID and Freja to show method choice, one-shot validation, sessions and clearing.
 * Each test builds its own service, so the only state that crosses tests is the process
 * environment, which is saved and restored, and parallel runs are disabled for the assembly.
 */
using System.IdentityModel.Tokens.Jwt;
using RensaNor.App.DataModels;
using RensaNor.App.Services.Auth.Organization;
using RensaNor.App.Services.Auth.Organization.AzureAd;
using RensaNor.App.Services.Auth.Personal;
using Xunit;

namespace RensaNor.App.Tests;

/// <summary>
/// The real AzureAdService against the MSAL stand-in, which signs in the account the AZUREAD_*
/// variables name; they are restored after each test.
/// </summary>
public sealed class OrganizationAuthRulesTests : IDisposable
{
    /// <summary>
    /// Every variable Account writes, so Dispose can put each one back.
    /// </summary>
    private static readonly string[] Variables = { "AZUREAD_NAME", "AZUREAD_USERNAME", "AZUREAD_ROLE", "AZUREAD_CANCEL" };
    /// <summary>
    /// Captured before the constructor's Account call, so it holds the values from outside the
    /// test; a null entry means the variable was unset, and restoring null removes it again.
    /// </summary>
    private readonly Dictionary<string, string> _saved = Variables.ToDictionary(v => v, Environment.GetEnvironmentVariable);
    private readonly OrganizationAuthService _auth = new(new AzureAdService(), null);
    /// <summary>
    /// Counts SignInStarting events, which are sign-ins that were not answered from the kept
    /// result.
    /// </summary>
    private int _signIns;

    public OrganizationAuthRulesTests()
    {
        Account("Anna Berg");
        // Subscribed after Account, so the count starts at zero in each test.
        _auth.SignInStarting += (s, e) => _signIns++;
    }

    public void Dispose()
    {
        foreach (var (name, value) in _saved) Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>
    /// Only the display name varies between tests; AZUREAD_CANCEL set to "1" asks for a canceled
    /// sign-in, and null removes it for a normal one.
    /// </summary>
    private static void Account(string name, bool cancel = false)
    {
        Environment.SetEnvironmentVariable("AZUREAD_NAME", name);
        Environment.SetEnvironmentVariable("AZUREAD_USERNAME", "anna@org.se");
        Environment.SetEnvironmentVariable("AZUREAD_ROLE", "Nurse");
        Environment.SetEnvironmentVariable("AZUREAD_CANCEL", cancel ? "1" : null);
    }

    /// <summary>
    /// One partner id for the whole class, so two Org calls with partner: true select the same
    /// partner and count as the same sign-in target.
    /// </summary>
    private static readonly Guid PartnerId = Guid.NewGuid();

    /// <summary>
    /// Each call makes a new Organization with a new Id, so reuse in these tests depends on the
    /// client id and partner, not on the object or its Id.
    /// </summary>
    private static Organization Org(string clientId = "client", bool partner = false) => new()
    {
        Id = Guid.NewGuid(),
        Name = "Org",
        UserName = "anna@org.se",
        AuthSettingsAzureAd = new AuthSettingsAzureAd { ClientId = clientId, TenantId = "tenant" },
        SelectedPartner = partner ? new Partner { OrganizationId = PartnerId, ClintId = "partner-client" } : null,
    };

    /// <summary>
    /// Single fails unless the token carries exactly one audience.
    /// </summary>
    private static string Audience(string token) => new JwtSecurityTokenHandler().ReadJwtToken(token).Audiences.Single();

    /// <summary>
    /// Switching the account to Bo Ek shows the second call did not sign in: it returns the very
    /// first result object with Anna Berg, and the last-used sign-in does too.
    /// </summary>
    [Fact]
    public async Task Signing_in_again_with_the_same_client_and_partner_reuses_the_result()
    {
        var first = await _auth.SignInAsync(Org(partner: true));
        Assert.Equal((SignInStatus.Success, "Anna Berg", "Nurse", "anna@org.se"), (first.Status, first.Name, first.Role, first.Username));

        Account("Bo Ek");
        Assert.Same(first, await _auth.SignInAsync(Org(partner: true)));
        Assert.Same(first, await _auth.SignInWithLastUsedOrganizationAsync());
        Assert.Equal(1, _signIns);
    }

    /// <summary>
    /// Each row changes one thing from the first sign-in: the client id, an added partner, or a
    /// ClearAuth in between. Every time Azure AD is asked again, and the token's audience is the
    /// partner's client id when a partner is set, else the organization's.
    /// </summary>
    [Theory]
    [InlineData("other", false, false)]
    [InlineData("client", true, false)]
    [InlineData("client", false, true)]
    public async Task Another_client_or_partner_or_a_cleared_sign_in_signs_in_again(string clientId, bool partner, bool clear)
    {
        await _auth.SignInAsync(Org());
        if (clear) _auth.ClearAuth();

        Account("Bo Ek");
        var second = await _auth.SignInAsync(Org(clientId, partner));

        Assert.Equal(2, _signIns);
        Assert.Equal("Bo Ek", second.Name);
        Assert.Equal(partner ? "partner-client" : clientId, Audience(_auth.AuthToken));
    }

    /// <summary>
    /// A new service starts expired and has nothing for SignInWithLastUsedOrganizationAsync to
    /// reuse. A sign-in puts TokenValidToUtc about an hour ahead, and the 59 to 61 minute window
    /// allows for run time. ClearAuth resets the token to an empty string, not null, and also
    /// forgets the last organization.
    /// </summary>
    [Fact]
    public async Task The_sign_in_expires_when_cleared_and_nothing_is_left_to_reuse()
    {
        Assert.True(_auth.LoginExpired);
        Assert.Equal(SignInStatus.Unknown, (await _auth.SignInWithLastUsedOrganizationAsync()).Status);

        await _auth.SignInAsync(Org());
        Assert.False(_auth.LoginExpired);
        Assert.InRange(_auth.TokenValidToUtc.Value, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(61));

        _auth.ClearAuth();
        Assert.True(_auth.LoginExpired);
        Assert.Equal(string.Empty, _auth.AuthToken);
        Assert.Equal(SignInStatus.Unknown, (await _auth.SignInWithLastUsedOrganizationAsync()).Status);
    }

    /// <summary>
    /// A canceled result is returned but not kept: LoginExpired stays true and the next sign-in
    /// asks Azure AD again, which makes two SignInStarting events.
    /// </summary>
    [Fact]
    public async Task A_cancelled_sign_in_gives_canceled_and_is_not_reused()
    {
        Account("Anna Berg", cancel: true);
        var cancelled = await _auth.SignInAsync(Org());
        Assert.Equal(SignInStatus.Canceled, cancelled.Status);
        Assert.True(_auth.LoginExpired);

        Account("Anna Berg");
        Assert.Equal(SignInStatus.Success, (await _auth.SignInAsync(Org())).Status);
        Assert.Equal(2, _signIns);
    }

    /// <summary>
    /// The MSAL stand-in's tokens live an hour; this gives one that is about to expire.
    /// </summary>
    private sealed class ShortLivedAzureAd : IAzureAdService
    {
        /// <summary>
        /// How long each returned token stays valid, counted from the call.
        /// </summary>
        public TimeSpan Left;
        /// <summary>
        /// Counts calls that reached this service, so a reused result leaves it unchanged.
        /// </summary>
        public int Calls;

        /// <summary>
        /// Succeeds without setting a token, so only the expiry time matters here.
        /// </summary>
        public Task<AzureAdSignInResult> SignInAsync(string clientId, string tenantId, string loginHint)
        {
            Calls++;
            return Task.FromResult(new AzureAdSignInResult { Status = SignInStatus.Success, TokenValidToUtc = DateTime.UtcNow + Left });
        }

        public Task SignOutAsync(string clientId, string tenantId) => Task.CompletedTask;
    }

    /// <summary>
    /// With 30 seconds left the token is under the minute, so it counts as expired and the second
    /// sign-in calls again (2 calls); with 120 seconds it is reused (1 call).
    /// </summary>
    [Theory]
    [InlineData(30, true)]
    [InlineData(120, false)]
    public async Task A_token_with_less_than_a_minute_left_counts_as_expired(int secondsLeft, bool expired)
    {
        var azureAd = new ShortLivedAzureAd { Left = TimeSpan.FromSeconds(secondsLeft) };
        var auth = new OrganizationAuthService(azureAd, null);

        await auth.SignInAsync(Org());
        Assert.Equal(expired, auth.LoginExpired);
        await auth.SignInAsync(Org());
        Assert.Equal(expired ? 2 : 1, azureAd.Calls);
    }
}

/// <summary>
/// Runs PersonalAuthService with one provider object per method and records every
/// AuthenticationCompleted result.
/// </summary>
public sealed class PersonalAuthRulesTests : IDisposable
{
    private readonly FreshDevice _device = new();
    private readonly Provider _bankId = new(AuthMethod.BankId);
    private readonly Provider _freja = new(AuthMethod.Freja);
    private readonly PersonalAuthService _auth;
    /// <summary>
    /// Every result raised by AuthenticationCompleted, in order, so tests can count the events and
    /// inspect them.
    /// </summary>
    private readonly List<PersonalAuthResult> _completed = new();

    public PersonalAuthRulesTests()
    {
        // The BankID provider is passed first and the Freja one second.
        _auth = new PersonalAuthService(_bankId, _freja, null);
        _auth.AuthenticationCompleted += (s, result) => _completed.Add(result);
    }

    public void Dispose() => _device.Dispose();

    /// <summary>
    /// Stands in for the BankID and Freja providers, which call the server.
    /// </summary>
    private sealed class Provider : IBankIdAuthProvider, IFrejaAuthProvider
    {
        public Provider(AuthMethod method) => AuthMethod = method;

        public AuthMethod AuthMethod { get; }
        public int Authenticated { get; private set; }
        public int Validated { get; private set; }
        /// <summary>
        /// By default a validated result that lives 30 minutes; tests replace it, or change its
        /// TimeToLive, before validating.
        /// </summary>
        public PersonalAuthResult Result { get; set; } = new() { IsValidated = true, ReferenceId = "ref", Name = "Anna", TimeToLive = TimeSpan.FromMinutes(30) };

        /// <summary>
        /// The counters show which provider the service chose and how often.
        /// </summary>
        public Task Authenticate() { Authenticated++; return Task.CompletedTask; }
        /// <summary>
        /// Returns the same Result object each time, which lets tests compare it with Assert.Same.
        /// </summary>
        public Task<PersonalAuthResult> Validate() { Validated++; return Task.FromResult(Result); }
    }

    /// <summary>
    /// Authenticate alone does not store the method: after the explicit BankID call, the stored
    /// Freja still picks the Freja provider, giving counts (1, 1).
    /// </summary>
    [Fact]
    public async Task An_explicit_method_wins_over_the_stored_one_which_is_used_otherwise()
    {
        _auth.PersonalAuthMethod = AuthMethod.Freja;

        Assert.True(await _auth.Authenticate(AuthMethod.BankId));
        Assert.Equal((1, 0), (_bankId.Authenticated, _freja.Authenticated));

        Assert.True(await _auth.Authenticate());
        Assert.Equal((1, 1), (_bankId.Authenticated, _freja.Authenticated));
    }

    /// <summary>
    /// Validate with no pending Authenticate does nothing. After one Authenticate, the first
    /// Validate uses it up, and a second neither calls the provider nor raises an event. Success
    /// stores BankID, builds a session valid for the result's 30-minute TimeToLive from about the
    /// moment of validation, and gives the header bankid with the result's reference.
    /// </summary>
    [Fact]
    public async Task Validation_runs_once_after_authenticate_and_success_stores_the_method_and_a_session()
    {
        await _auth.Validate();
        Assert.Equal(0, _bankId.Validated);
        Assert.Empty(_completed);

        await _auth.Authenticate(AuthMethod.BankId);
        var before = DateTimeOffset.Now;
        await _auth.Validate();
        await _auth.Validate();

        Assert.Equal(1, _bankId.Validated);
        Assert.Same(_bankId.Result, Assert.Single(_completed));
        Assert.Equal(AuthMethod.BankId, _auth.PersonalAuthMethod);
        Assert.True(_auth.IsIdentified && _auth.HasSelectedProvider && _auth.HasActiveSession);
        Assert.Equal(("ref", "Anna"), (_auth.Session.ReferenceId, _auth.Session.UserName));
        Assert.InRange(_auth.Session.ValidTo, before.AddMinutes(30), DateTimeOffset.Now.AddMinutes(30));
        Assert.Equal(("bankid", "ref"), (_auth.AuthHeaderData.AuthHeader, _auth.AuthHeaderData.Reference));

        // A new sign-in drops the session it replaces.
        await _auth.Authenticate(AuthMethod.Freja);
        Assert.Null(_auth.Session);
        Assert.False(_auth.HasActiveSession);
    }

    /// <summary>
    /// A result with IsValidated false still reaches listeners, so the caller can see UserCanceled,
    /// but the method stays Undefined and no session is made.
    /// </summary>
    [Fact]
    public async Task A_failed_validation_stores_nothing_but_is_reported()
    {
        _freja.Result = new PersonalAuthResult { IsValidated = false, UserCanceled = true };

        await _auth.Authenticate(AuthMethod.Freja);
        await _auth.Validate();

        Assert.True(Assert.Single(_completed).UserCanceled);
        Assert.Equal(AuthMethod.Undefined, _auth.PersonalAuthMethod);
        Assert.False(_auth.IsIdentified || _auth.HasSelectedProvider);
        Assert.Null(_auth.Session);
    }

    /// <summary>
    /// A TimeToLive of minus one second gives a ValidTo already past: the session is stored, but
    /// HasActiveSession is false.
    /// </summary>
    [Fact]
    public async Task A_session_past_its_lifetime_is_not_active()
    {
        _bankId.Result.TimeToLive = TimeSpan.FromSeconds(-1);

        await _auth.Authenticate(AuthMethod.BankId);
        await _auth.Validate();

        Assert.NotNull(_auth.Session);
        Assert.False(_auth.HasActiveSession);
    }

    /// <summary>
    /// Clear resets the method and the session. The second half shows it also drops a pending
    /// Authenticate: the Validate after it leaves the provider's count at 1 from the first round.
    /// </summary>
    [Fact]
    public async Task Clear_forgets_the_method_the_session_and_a_pending_validation()
    {
        await _auth.Authenticate(AuthMethod.BankId);
        await _auth.Validate();
        _auth.Clear();

        Assert.Equal(AuthMethod.Undefined, _auth.PersonalAuthMethod);
        Assert.False(_auth.IsIdentified);
        Assert.Null(_auth.Session);

        await _auth.Authenticate(AuthMethod.BankId);
        _auth.Clear();
        await _auth.Validate();
        Assert.Equal(1, _bankId.Validated);
    }

    /// <summary>
    /// Undefined maps to an empty string, not null; the other methods map to lower-case names.
    /// </summary>
    [Theory]
    [InlineData(AuthMethod.Undefined, "")]
    [InlineData(AuthMethod.BankId, "bankid")]
    [InlineData(AuthMethod.Freja, "freja")]
    public void The_auth_header_names_the_stored_method(AuthMethod method, string header)
    {
        _auth.PersonalAuthMethod = method;
        Assert.Equal(header, _auth.AuthHeader);
    }
}
