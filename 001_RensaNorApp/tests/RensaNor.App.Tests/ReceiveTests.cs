/*
 * Runs two phone processes against the shared server to check how an identification reaches its
 * receiver: by push, by the ready page's check when notifications are off, and by typing its
 * six-digit code. Each test registers both phones, then drives the sender through BankID and the
 * create page while waiting on texts from both screens. SendTo and EnterCode hold the step
 * sequences that the tests share.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class ReceiveTests
{
    private readonly Server _server;

    public ReceiveTests(Server server) => _server = server;

    [Fact]
    public void A_pushed_identification_opens_is_answered_and_the_sender_sees_both()
    {
        using var sender = new PhoneProcess(_server);
        // The receiver's profile names give the sender the text Robin Lund to wait for once the
        // identification is answered.
        using var receiver = new PhoneProcess(_server, profile: new { ownerFirstName = "Robin", ownerLastName = "Lund" });
        Steps.Register(sender);
        Steps.Register(receiver);
        SendTo(sender, receiver.SimNumber);

        Assert.Contains("== IncomingSessionPage", receiver.Wait("Alex Svensson"));
        Assert.Contains(">> push identification ", receiver.Events);
        sender.Wait("Identification viewed by");

        receiver.Tap("Do you want to identify yourself back?");
        receiver.Wait("== popup SelectAuthPopup");
        receiver.Tap("BankID");
        receiver.Wait("Your identification back");
        var answered = sender.Wait("Robin Lund");
        Assert.Contains("Identification back from", answered);
    }

    [Fact]
    public void An_identification_is_found_by_polling_when_notifications_are_off()
    {
        string folder, number;
        // The first receiver is disposed before anything is sent, and its folder and SIM number
        // carry the registration into the later process.
        using (var receiver = new PhoneProcess(_server, profile: new { notificationsEnabled = false }))
        {
            Steps.Register(receiver);
            folder = receiver.Folder;
            number = receiver.SimNumber;
        }

        using var sender = new PhoneProcess(_server);
        Steps.Register(sender);
        SendTo(sender, number);

        // With notifications off the phone hands no push to the app; the ready page's check finds it.
        using var again = new PhoneProcess(_server, folder: folder);
        Assert.Contains("== IncomingSessionPage", again.Wait("Alex Svensson"));
    }

    [Fact]
    public void An_identification_is_opened_by_its_code_and_an_unknown_code_is_not_found()
    {
        using var sender = new PhoneProcess(_server);
        using var receiver = new PhoneProcess(_server);
        Steps.Register(sender);
        Steps.Register(receiver);
        Steps.Identify(sender, "BankID");
        sender.Wait("== CreateSessionPage");
        sender.Tap("Create an identification");
        // The code is read from the sender's screen text, as six digits alone on a line indented
        // by four spaces.
        var code = Regex.Match(sender.Wait("Identification created"), @"\n    (\d{6})\n").Groups[1].Value;

        receiver.Tap("Enter an identification code");
        // Chooses a code that cannot be the created one: 000001 when the created code is 000000,
        // else 000000.
        EnterCode(receiver, code == "000000" ? "000001" : "000000");
        receiver.Wait("Not found");
        EnterCode(receiver, code);
        Assert.Contains("== IncomingSessionPage", receiver.Wait("Alex Svensson"));
        sender.Wait("Identification viewed by");
    }

    private static void SendTo(PhoneProcess sender, string number)
    {
        Steps.Identify(sender, "BankID");
        sender.Wait("== CreateSessionPage");
        sender.Type("Enter mobile number", number);
        sender.Tap("Continue");
        sender.Wait("button Send identification");
        sender.Tap("Send identification");
        sender.Wait("Identification sent to");
    }

    private static void EnterCode(PhoneProcess phone, string code)
    {
        phone.Wait("entry CodeDigit6");
        for (var i = 0; i < 6; i++)
        {
            // Fills the entries CodeDigit1 to CodeDigit6 with one character each, so the code must
            // hold at least six characters.
            phone.Type("CodeDigit" + (i + 1), code[i].ToString());
        }
    }
}
