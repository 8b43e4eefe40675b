using System.Text.RegularExpressions;
using RensaNor.App.Extensions;
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class HistoryTests
{
    private readonly Server _server;

    public HistoryTests(Server server) => _server = server;

    [Fact]
    public async Task History_pages_its_events_and_opens_one_from_each_direction()
    {
        using var phone = new PhoneProcess(_server);
        Steps.Register(phone);
        // The same person sends twenty identifications from another device...
        var me = await Api.Register(_server, phone.SimNumber);
        var firstSent = Server.NewNumber();
        await Api.Client(_server).Identification.Send(firstSent, null, me, null);
        for (var i = 1; i < 20; i++)
        {
            await Api.Client(_server).Identification.Send(Server.NewNumber(), null, me, null);
        }

        // ...and someone else identifies to this number, which opens on the phone.
        var other = Server.NewNumber();
        await Api.Client(_server).Identification.Send(phone.SimNumber, null, await Api.Register(_server, other), null);
        phone.Wait("== IncomingSessionPage");
        phone.Tap("BackCommand");
        // Until it is opened from history, the ready page counts it as unread.
        Assert.True(ShowsUnread(phone, true));

        phone.Wait("tap History");
        phone.Tap("tap History");
        phone.Wait("== popup SelectAuthPopup");
        phone.Tap("BankID");
        var firstPage = phone.Wait("button Show more");
        Assert.Equal(20, Regex.Matches(firstPage, @"^\[\d+\] tap .*/ \d", RegexOptions.Multiline).Count);
        phone.Tap("Show more");
        // The oldest comes with the second page.
        var bothPages = phone.Wait(firstSent.ToFormattedPhone());
        Assert.Equal(21, Regex.Matches(bothPages, @"^\[\d+\] tap .*/ \d", RegexOptions.Multiline).Count);

        phone.Tap("tap " + other.ToFormattedPhone());
        var received = phone.Wait("== IncomingSessionPage");
        Assert.Contains("Identification from", received);
        phone.Tap("BackCommand");
        phone.Wait("== EventsPage");
        phone.Tap("tap " + firstSent.ToFormattedPhone());
        Assert.Contains("Identification sent to", phone.Wait("== SendSessionPage"));
        phone.Tap("BackCommand");
        phone.Wait("== EventsPage");
        phone.Tap("BackCommand");
        Assert.True(ShowsUnread(phone, false));
    }

    /// <summary>
    /// The ready page asks for the count when it appears, so the badge follows a moment later.
    /// </summary>
    private static bool ShowsUnread(PhoneProcess phone, bool expected)
    {
        for (var i = 0; i < 50; i++)
        {
            if (phone.Run("show").Contains("== ReadyToUsePage") && phone.Screen.Contains("sent and received\n    1\n") == expected) return true;
            Thread.Sleep(100);
        }

        return false;
    }
}
