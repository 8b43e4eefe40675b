/*
 * Checks UserContext rules in memory: what counts as registered, when a new registration is
 * needed, merging connected organizations, the daily limit on private identifications, and what
 * Clear keeps. Each test class builds a FreshDevice first so that Preferences and SecureStorage
 * start empty in a new temp folder. UserContext reads those stores, as the test that sets
 * LastPrivateIdentification directly shows.
 */
using System.Globalization;
using RensaNor.App.DataModels;
using RensaNor.App.Services.UserContext;
using Xamarin.Essentials;
using Xunit;

namespace RensaNor.App.Tests;

/// <summary>
/// A new device folder for the Essentials stand-in's Preferences and SecureStorage, which are
/// process-wide: create one in each test class's constructor.
/// </summary>
public sealed class FreshDevice : IPlatformActions, IDisposable
{
    /// <summary>
    /// Each instance gets its own temp folder, which Dispose deletes along with its contents.
    /// </summary>
    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("rules");

    /// <summary>
    /// Points the process-wide Platform at this folder and this object's actions, so the last
    /// FreshDevice created wins.
    /// </summary>
    public FreshDevice() => Platform.Init(_folder.FullName, this);

    public string AppVersion => "1.0";
    public string AppBuild => "1";
    /// <summary>
    /// The platform actions do nothing: opening, dialing and settings complete at once, and picking
    /// a contact returns null.
    /// </summary>
    public Task OpenAsync(string uri) => Task.CompletedTask;
    public void Dial(string number) { }
    public void ShowSettings() { }
    public Task<Contact> PickContactAsync() => Task.FromResult<Contact>(null);

    public void Dispose() => _folder.Delete(true);
}

public sealed class UserContextRulesTests : IDisposable
{
    /// <summary>
    /// Field initializers run in order, so the device is set up before UserContext is built.
    /// </summary>
    private readonly FreshDevice _device = new();
    private readonly UserContext _user = new();

    public void Dispose() => _device.Dispose();

    private static Organization Org(Guid id, params Guid[] partners) => new() { Id = id, Name = "Org", PartnerIds = partners.ToList() };

    /// <summary>
    /// Registered means a verified non-empty number or any connected organization. Registered
    /// private needs the verified number, so an organization alone gives true and false.
    /// </summary>
    [Theory]
    [InlineData("0701234567", false, false, false, false)]
    [InlineData("", true, false, false, false)]
    [InlineData("0701234567", true, false, true, true)]
    [InlineData("", false, true, true, false)]
    public void Registered_means_a_verified_number_or_an_organization(string phone, bool verified, bool organization, bool registered, bool registeredPrivate)
    {
        _user.PhoneNumber = phone;
        _user.PhoneNumberIsVerified = verified;
        if (organization) _user.AddConnectedOrganization(Org(Guid.NewGuid()));

        Assert.Equal(registered, _user.IsRegistered);
        Assert.Equal(registeredPrivate, _user.IsRegisteredPrivate);
        Assert.Equal(organization, _user.IsConnectedToAnyOrganization);
    }

    /// <summary>
    /// Nothing is needed while unregistered. Once registered, a new registration is needed when the
    /// language differs from the current UI culture's two-letter name, or when a device token is
    /// not yet marked registered.
    /// </summary>
    [Fact]
    public void A_new_registration_is_needed_when_registered_and_the_language_or_an_unreported_device_token_changed()
    {
        var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        _user.UserLanguage = "xx";
        Assert.False(_user.NewRegistrationNeeded);

        _user.PhoneNumber = "0701234567";
        _user.PhoneNumberIsVerified = true;
        Assert.True(_user.NewRegistrationNeeded);

        _user.UserLanguage = language;
        Assert.False(_user.NewRegistrationNeeded);

        _user.DeviceToken = "token";
        Assert.True(_user.NewRegistrationNeeded);

        _user.DeviceTokenRegistered = true;
        Assert.False(_user.NewRegistrationNeeded);
    }

    /// <summary>
    /// The second add with the same id merges partners without repeating first, giving first then
    /// second; only the distinct id adds a second organization.
    /// </summary>
    [Fact]
    public void Adding_a_connected_organization_again_merges_its_partners()
    {
        Guid id = Guid.NewGuid(), first = Guid.NewGuid(), second = Guid.NewGuid();
        _user.AddConnectedOrganization(Org(id, first));
        _user.AddConnectedOrganization(Org(id, first, second));
        _user.AddConnectedOrganization(Org(Guid.NewGuid()));

        Assert.Equal(2, _user.Organizations.Count);
        Assert.Equal(new[] { first, second }, _user.GetOrganization(id).PartnerIds);
    }

    [Fact]
    public void Connected_to_an_organization_needs_its_id_and_the_partner_when_one_is_given()
    {
        Guid id = Guid.NewGuid(), partner = Guid.NewGuid();
        _user.AddConnectedOrganization(Org(id, partner));

        Assert.True(_user.IsConnectedToOrganization(id, null));
        Assert.True(_user.IsConnectedToOrganization(id, partner));
        Assert.False(_user.IsConnectedToOrganization(id, Guid.NewGuid()));
        Assert.False(_user.IsConnectedToOrganization(partner, null));
    }

    [Fact]
    public void Five_private_identifications_a_day_reach_the_limit_and_a_new_day_starts_over()
    {
        // The fifth increase in a day is the one that reaches the limit.
        for (var i = 0; i < 4; i++) _user.IncreaseDailyPrivateIdentificationCount();
        Assert.False(_user.DailyPrivateIdentificationCountReached);
        _user.IncreaseDailyPrivateIdentificationCount();
        Assert.True(_user.DailyPrivateIdentificationCountReached);

        // The last one was yesterday: the stored count of five no longer applies, and the next
        // identification counts from one.
        Preferences.Set("LastPrivateIdentification", DateTime.Now.AddDays(-1));
        Assert.False(_user.DailyPrivateIdentificationCountReached);
        _user.IncreaseDailyPrivateIdentificationCount();
        Assert.False(_user.DailyPrivateIdentificationCountReached);
        for (var i = 0; i < 4; i++) _user.IncreaseDailyPrivateIdentificationCount();
        Assert.True(_user.DailyPrivateIdentificationCountReached);
    }

    /// <summary>
    /// Clear drops the user id, number, basic token, organizations, partners, consent, language and
    /// the device token's registered flag, while the device token and id survive.
    /// </summary>
    [Fact]
    public async Task Clear_resets_the_registration_but_keeps_the_device_token_and_id()
    {
        var deviceId = Guid.NewGuid();
        _user.DeviceToken = "token";
        _user.DeviceId = deviceId;
        _user.DeviceTokenRegistered = true;
        _user.UserId = Guid.NewGuid();
        _user.PhoneNumber = "0701234567";
        _user.PhoneNumberIsVerified = true;
        _user.ConsentAccepted = true;
        _user.UserLanguage = "sv";
        _user.JustRegisteredPrivate = true;
        await _user.SetBasicToken("basic");
        _user.AddConnectedOrganization(Org(Guid.NewGuid()));
        _user.AddConnectedPartner(new Partner { OrganizationId = Guid.NewGuid() });

        await _user.Clear();

        Assert.Equal("token", _user.DeviceToken);
        Assert.Equal(deviceId, _user.DeviceId);
        Assert.False(_user.IsRegistered);
        Assert.Null(_user.UserId);
        Assert.Equal(string.Empty, _user.PhoneNumber);
        Assert.Null(await _user.GetBasicToken());
        Assert.Empty(_user.Organizations);
        Assert.Empty(_user.Partners);
        Assert.False(_user.ConsentAccepted || _user.DeviceTokenRegistered || _user.JustRegisteredPrivate);
        Assert.Equal(string.Empty, _user.UserLanguage);
    }
}
