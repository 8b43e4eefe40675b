/*
 * Walks one phone process through the settings page: connecting a second organization, registering
 * a number, opening the contact entry and unregistering. It then checks that a registration
 * removed through the server API sends the app back to the register page. OpenSettings waits for
 * the settings command before tapping it.
 */
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class SettingsTests
{
    private readonly Server _server;

    public SettingsTests(Server server) => _server = server;

    [Fact]
    public void Settings_connect_more_register_a_number_contact_us_and_unregister()
    {
        using var phone = new PhoneProcess(_server);
        Steps.ConnectOrganization(phone, "KOMMUN");
        phone.Wait("You are now connected to Norrby kommun");

        OpenSettings(phone);
        phone.Tap("Connect to more");
        phone.Wait("entry Enter organization code");
        phone.Type("Enter organization code", "VCNORR");
        phone.Tap("Next");
        phone.Wait("You are now connected to Vårdcentralen Norr");

        OpenSettings(phone);
        phone.Tap("tap Register");
        Steps.EnterNumber(phone);
        phone.Wait("Enter the code from the SMS = ");
        // Verify is tapped without typing because the SMS code is already filled into the entry.
        phone.Tap("Verify");
        phone.Wait("You are registered");

        OpenSettings(phone);
        Assert.DoesNotContain("tap Register", phone.Screen);
        phone.Tap("contact.example");
        phone.Tap("Unregister");
        phone.Wait("== popup UnregisterPopup");
        phone.Tap("Yes, unregister");
        phone.Wait("== RegisterPage");
        // The tapped contact entry is expected to have opened the browser, which the phone records
        // as an event.
        Assert.Contains(">> browser https://vendor-homepage.example", phone.Events);
    }

    [Fact]
    public async Task A_registration_removed_elsewhere_sends_the_app_back_to_registering()
    {
        using var phone = new PhoneProcess(_server);
        Steps.Register(phone);
        OpenSettings(phone);

        // The same person unregisters from another device.
        await Api.Client(_server).User.Unregister(await Api.Register(_server, phone.SimNumber));

        phone.Tap("CloseCommand");
        phone.Wait("Registration removed");
        phone.Tap("OK");
        phone.Wait("== RegisterPage");
    }

    private static void OpenSettings(PhoneProcess phone)
    {
        phone.Wait("tap SettingsCommand");
        phone.Tap("SettingsCommand");
        phone.Wait("== SettingsPage");
    }
}
