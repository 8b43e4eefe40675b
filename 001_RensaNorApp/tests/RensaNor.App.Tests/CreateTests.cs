/*
 * Drives the phone process through creating identifications: an organization sending to a number
 * nobody has registered, and a private person making Freja code identifications until the daily
 * limit stops them.
 */
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class CreateTests
{
    private readonly Server _server;

    public CreateTests(Server server) => _server = server;

    [Fact]
    public void An_organization_identifies_itself_by_SMS_to_a_number_nobody_has_registered()
    {
        using var phone = new PhoneProcess(_server);
        Steps.ConnectOrganization(phone, "VCNORR");
        Steps.Identify(phone, "Vårdcentralen Norr");
        phone.Wait("== CreateSessionPage");
        phone.Type("Enter mobile number", Server.NewNumber());
        phone.Tap("Continue");
        // The number is nobody's, so an organization sends by SMS.
        phone.Wait("Send identification (SMS)");
        phone.Tap("Send identification (SMS)");
        var screen = phone.Wait("Identification sent to");
        // The sent screen names the sender's role and organization.
        Assert.Contains("Nurse", screen);
        Assert.Contains("Vårdcentralen Norr", screen);
    }

    [Fact]
    public void A_private_person_identifies_with_Freja_by_code_up_to_the_daily_limit()
    {
        using var phone = new PhoneProcess(_server);
        Steps.Register(phone);
        // Five rounds succeed, and the sixth attempt after the loop gets the limit message, so
        // this user's limit is five a day.
        for (var i = 0; i < 5; i++)
        {
            // Once chosen, the method is the only one offered.
            Steps.Identify(phone, "Freja eID");
            phone.Wait("== CreateSessionPage");
            phone.Tap("Create an identification");
            var screen = phone.Wait("Identification created");
            // The created code is six digits on its own indented line.
            Assert.Matches(@"\n    \d{6}\n", screen);
            Assert.Contains("Freja eID", screen);
            phone.Tap("BackCommand");
            phone.Wait("== CreateSessionPage");
            phone.Tap("BackCommand");
            phone.Wait("== ReadyToUsePage");
        }

        // At least one round went through Freja signing on the phone.
        Assert.Contains(">> freja sign", phone.Events);
        Steps.Identify(phone, "Freja eID");
        phone.Wait("as many private identifications as you may today");
    }
}
