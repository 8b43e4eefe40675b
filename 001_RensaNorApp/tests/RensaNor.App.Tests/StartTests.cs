/*
 * Checks how the app starts, using phone processes. A new device shows the welcome page, and a
 * second process on the same folder starts at the ready page and logs sleep and resume. The second
 * test expects a BankID sign-in started from History to be validated on resume, ending on the
 * events page.
 */
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class StartTests
{
    private readonly Server _server;

    public StartTests(Server server) => _server = server;

    [Fact]
    public void A_new_device_shows_welcome_and_a_registered_one_is_ready_to_use()
    {
        string folder;
        using (var phone = new PhoneProcess(_server))
        {
            phone.Wait("== WelcomePage");
            phone.Logged("APP_STARTED");
            Steps.Register(phone);
            folder = phone.Folder;
        }

        // Reusing the folder carries the registration over, so the welcome page must not appear.
        using var again = new PhoneProcess(_server, folder: folder);
        again.Wait("== ReadyToUsePage");
        Assert.DoesNotContain("WelcomePage", again.Run("show"));
        again.Run("sleep");
        again.Run("resume");
        again.Logged("APP_SLEEP");
        again.Logged("APP_RESUME");
    }

    [Fact]
    public void Resume_validates_a_pending_personal_sign_in()
    {
        using var phone = new PhoneProcess(_server);
        Steps.Register(phone);
        phone.Tap("History");
        phone.Wait("== popup SelectAuthPopup");
        phone.Tap("BankID");
        // The BankID app signs while the app sleeps; the app validates the order on resume.
        phone.Wait("== EventsPage");
        Assert.Contains(">> bankid sign", phone.Events);
        phone.Logged("APP_RESUME");
    }
}
