/*
 * Checks in memory how SessionPart fills from event data, push data and identifications, how it
 * words the identification method, how SessionContext clears itself and sets its expiry, and how
 * three multi-value converters combine bools. Event builds event data with a fixed creation time
 * and a creator whose source is freja, optionally with a reply three minutes later. Each test
 * reads back the resulting properties.
 */
using System.Globalization;
using RensaNor.App.DataModels;
using RensaNor.App.Services.Session;
using RensaNor.App.UI.Events.DataModel;
using RensaNor.App.Utils;
using Xunit;

namespace RensaNor.App.Tests;

public class SessionRulesTests
{
    private static readonly DateTimeOffset Created = new(2024, 5, 1, 10, 0, 0, TimeSpan.Zero);
    private static readonly DateTimeOffset Replied = Created.AddMinutes(3);

    private static EventData Event(Reply reply = null) => new()
    {
        Created = Created,
        Creator = new Creator { Name = "Creator", OrganizationName = "Org", Role = "Nurse", ImageUrl = "https://c/i.png", Source = "freja" },
        Reply = reply,
    };

    [Fact]
    public void The_creator_of_an_event_is_identified_at_its_creation()
    {
        var part = new SessionPart();
        part.SetFromEventData(Event(), isCreator: true);

        Assert.True(part.IsSessionCreator && part.IsIdentified && part.IsInitialized);
        Assert.Equal(("Creator", "Org", "Nurse", "https://c/i.png"), (part.Name, part.OrganizationName, part.Role, part.ImageUrl));
        Assert.Equal(AuthMethod.Freja, part.IdentifiedWith);
        Assert.Equal(Created, part.IdentificationTime);
    }

    [Fact]
    public void The_replier_of_an_event_is_identified_at_the_reply_and_has_seen_it_when_opened()
    {
        // Starting as creator shows that isCreator: false clears the flag rather than leaving it
        // as it was.
        var part = new SessionPart { IsSessionCreator = true };
        var data = Event(new Reply { Name = "Replier", OrganizationName = "Other", PartnerOrganizationName = "Partner", Replied = Replied, Source = "bankid" });
        // Setting Opened is what separates this case from the later table, where Opened is never
        // set and HasSeenIdentification stays false.
        data.Opened = Replied;
        part.SetFromEventData(data, isCreator: false);

        Assert.False(part.IsSessionCreator);
        // With a partner organization name on the reply, the part is expected to count as acting
        // on behalf of someone.
        Assert.True(part.IsIdentified && part.HasSeenIdentification && part.IsOnBehalfOf);
        Assert.Equal(("Replier", "Other"), (part.Name, part.OrganizationName));
        Assert.Equal(AuthMethod.BankId, part.IdentifiedWith);
        Assert.Equal(Replied, part.IdentificationTime);
    }

    [Fact]
    public void An_event_without_a_reply_leaves_the_other_part_unidentified()
    {
        var part = new SessionPart();
        part.SetFromEventData(Event(), isCreator: false);

        Assert.True(part.IsInitialized);
        // Without a reply nothing about the other part is known, yet it still counts as
        // initialized.
        Assert.False(part.IsSessionCreator || part.IsIdentified);
        Assert.Null(part.Name);
    }

    /// <summary>
    /// While unanswered, the reply name holds the number that was asked, and PhoneNumber takes it.
    /// Once answered, as with Anna, PhoneNumber is 0, and a null name gives null.
    /// HasSeenIdentification stays false in every row because Opened is never set.
    /// </summary>
    [Theory]
    [InlineData("0701234567", false, "0701234567")]
    [InlineData("Anna", true, "0")]
    [InlineData(null, false, null)]
    public void The_number_asked_is_kept_from_the_reply_name_until_answered_unless_the_code_was_used(string replyName, bool replied, string phoneNumber)
    {
        var part = new SessionPart();
        part.SetFromEventData(Event(new Reply { Name = replyName, Replied = replied ? Replied : null }), isCreator: false);

        Assert.Equal(phoneNumber, part.PhoneNumber);
        Assert.Equal((replied, false), (part.IsIdentified, part.HasSeenIdentification));
    }

    /// <summary>
    /// Source names map case-sensitively: bankid and freja match, while BankID gives Undefined, yet
    /// the part still counts as identified.
    /// </summary>
    [Theory]
    [InlineData("bankid", AuthMethod.BankId)]
    [InlineData("freja", AuthMethod.Freja)]
    [InlineData("BankID", AuthMethod.Undefined)]
    public void Pushes_and_identifications_take_the_method_from_the_exact_source_name(string source, AuthMethod method)
    {
        var fromPush = new SessionPart();
        fromPush.SetFromPushData(new PushData { Name = "Anna", OrganizationName = "Org", Role = "Nurse", Source = source });
        var fromIdentification = new SessionPart { IsSessionCreator = true };
        fromIdentification.SetFromIdentification(new Identification { Name = "Anna", Source = source }, null);

        Assert.Equal(method, fromPush.IdentifiedWith);
        Assert.Equal(method, fromIdentification.IdentifiedWith);
        Assert.True(fromPush.IsIdentified && fromIdentification.IsIdentified);
        Assert.Equal(("Anna", "Org", "Nurse"), (fromPush.Name, fromPush.OrganizationName, fromPush.Role));

        // An identification changes who created the session only when it is told.
        Assert.True(fromIdentification.IsSessionCreator);
        // Passing false turns the creator flag off, whereas the earlier null left it as it was.
        fromIdentification.SetFromIdentification(new Identification { Source = source }, false);
        Assert.False(fromIdentification.IsSessionCreator);
    }

    /// <summary>
    /// An unidentified part shows nothing, and BankId and Freja show their resource texts. Any
    /// other method shows the role and organization joined by a comma, or just the organization
    /// when the role is null.
    /// </summary>
    [Theory]
    [InlineData(false, AuthMethod.BankId, "Nurse", "")]
    [InlineData(true, AuthMethod.BankId, "Nurse", "BankId")]
    [InlineData(true, AuthMethod.Freja, "Nurse", "Freja")]
    [InlineData(true, AuthMethod.Undefined, "Nurse", "Nurse, Org")]
    [InlineData(true, AuthMethod.AzureAd, null, "Org")]
    public void Identified_with_shows_the_method_or_the_role_and_organization(bool identified, AuthMethod method, string role, string expected)
    {
        var part = new SessionPart { OrganizationName = "Org", Role = role };
        if (identified) part.SetAsIdentified(method);

        // Maps the row's symbolic name to the resource text, so the rows hold in whatever language
        // the resources hold.
        var shown = expected switch { "BankId" => AppResources.BankId, "Freja" => AppResources.Freja, _ => expected };
        Assert.Equal(shown, part.IdentifiedWithString);
    }

    /// <summary>
    /// The partial clear keeps the same Me object with its name and creator flag but drops its
    /// identification, keeps the code, and empties the counterpart, expiry and flags. Clear with a
    /// code instead replaces Me and sets that code.
    /// </summary>
    [Fact]
    public void Clearing_all_but_the_initial_setup_keeps_me_and_the_code_but_not_my_identification()
    {
        var session = new SessionContext { Code = "123456", IsManualCode = true, IsOpenedFromHistory = true };
        session.SetExpiresAt(TimeSpan.FromMinutes(5));
        session.Me.Init("Me", isSessionCreator: true);
        session.Me.SetAsIdentified(AuthMethod.BankId);
        session.Me.HasSeenIdentification = true;
        session.Counterpart.Init("Other");
        var me = session.Me;

        session.ClearAllButTheInitialSessionSetup();

        Assert.Same(me, session.Me);
        Assert.Equal(("Me", true), (me.Name, me.IsSessionCreator));
        Assert.False(me.IsIdentified || me.HasSeenIdentification);
        Assert.Equal(AuthMethod.Undefined, me.IdentifiedWith);
        Assert.Equal("123456", session.Code);
        Assert.Null(session.Counterpart.Name);
        Assert.Null(session.ExpiresAt);
        Assert.False(session.IsManualCode || session.IsOpenedFromHistory);

        session.Clear("654321");

        Assert.NotSame(me, session.Me);
        Assert.Null(session.Me.Name);
        Assert.Equal("654321", session.Code);
    }

    [Fact]
    public void The_expiry_is_now_plus_the_lifetime_or_none()
    {
        var session = new SessionContext();
        // Reading the clock before and after the call bounds the expected expiry: at least before
        // plus 90 seconds, at most now plus 90 seconds.
        var before = DateTimeOffset.Now;
        session.SetExpiresAt(TimeSpan.FromSeconds(90));
        Assert.InRange(session.ExpiresAt.Value, before.AddSeconds(90), DateTimeOffset.Now.AddSeconds(90));

        session.SetExpiresAt(null);
        Assert.Null(session.ExpiresAt);
    }
}

/// <summary>
/// Checks AllTrue, AllFalse and AnyTrue over arrays of values. A non-bool value counts as failing
/// the rule, and an empty array gives true for both All converters and false for AnyTrue.
/// </summary>
public class ConverterRulesTests
{
    /// <summary>
    /// Converters are looked up by name because attribute arguments must be constants and cannot
    /// hold converter instances.
    /// </summary>
    private static readonly Dictionary<string, Xamarin.Forms.IMultiValueConverter> Converters = new()
    {
        ["AllTrue"] = new AllTrueMultiConverter(),
        ["AllFalse"] = new AllFalseMultiConverter(),
        ["AnyTrue"] = new AnyTrueMultiConverter(),
    };

    private static object Convert(string converter, object[] values, Type target) =>
        Converters[converter].Convert(values, target, null, CultureInfo.InvariantCulture);

    [Theory]
    [InlineData("AllTrue", new object[] { true, true }, true)]
    [InlineData("AllTrue", new object[] { true, false }, false)]
    [InlineData("AllTrue", new object[] { true, "x" }, false)]
    [InlineData("AllTrue", new object[0], true)]
    [InlineData("AllFalse", new object[] { false, false }, true)]
    [InlineData("AllFalse", new object[] { false, true }, false)]
    [InlineData("AllFalse", new object[] { false, "x" }, false)]
    [InlineData("AllFalse", new object[0], true)]
    [InlineData("AnyTrue", new object[] { false, true }, true)]
    [InlineData("AnyTrue", new object[] { false, false }, false)]
    [InlineData("AnyTrue", new object[] { false, "x" }, false)]
    [InlineData("AnyTrue", new object[0], false)]
    public void Each_converter_combines_bools_by_its_rule(string converter, object[] values, bool expected)
    {
        Assert.Equal(expected, Convert(converter, values, typeof(bool)));
    }

    /// <summary>
    /// Each row's value satisfies its converter, so only the target changes the result. An object
    /// target accepts the bool and gives true, a string target gives false, and a null values array
    /// gives false even for a bool target.
    /// </summary>
    [Theory]
    [InlineData("AllTrue", true)]
    [InlineData("AllFalse", false)]
    [InlineData("AnyTrue", true)]
    public void No_values_or_a_target_that_cannot_take_a_bool_gives_false(string converter, bool value)
    {
        Assert.Equal(true, Convert(converter, new object[] { value }, typeof(object)));
        Assert.Equal(false, Convert(converter, new object[] { value }, typeof(string)));
        Assert.Equal(false, Convert(converter, null, typeof(bool)));
    }
}
