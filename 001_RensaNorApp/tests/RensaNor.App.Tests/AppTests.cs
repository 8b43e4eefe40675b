/*
 * Drives the phone process against the shared server to check the information popup, link opening,
 * theme colours and analytics logging, then checks toggles through the app's own API client.
 */
using Microsoft.Extensions.Logging.Abstractions;
using RensaNor.App.Services.Toggles;
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class AppTests
{
    private readonly Server _server;

    public AppTests(Server server) => _server = server;

    [Fact]
    public void Information_popup_theme_switch_and_analytics()
    {
        using var phone = new PhoneProcess(_server);
        Steps.Register(phone);
        phone.Tap("Enter an identification code");
        phone.Wait("== EnterCodePage");
        phone.Tap("InfoCommand");
        var information = phone.Wait("== popup InformationPopup");
        Assert.Contains("Version\n    1.0.1", information);
        phone.Tap("vendor-homepage.example");
        phone.Run("back");
        // Back closes only the popup; the second back below leaves the code page.
        Assert.DoesNotContain("InformationPopup", phone.Run("show"));

        phone.Run("back");
        phone.Wait("tap SettingsCommand");
        phone.Tap("SettingsCommand");
        var light = phone.Wait("== SettingsPage");
        phone.Run("theme dark");
        var dark = phone.Run("show");
        // The light screen shows that colour in its header line, and switching to dark must remove
        // it everywhere.
        Assert.Contains("== SettingsPage #FFDFF2F7", light);
        Assert.DoesNotContain("#FFDFF2F7", dark);

        Assert.Contains(">> browser https://vendor-homepage.example", phone.Events);
        // Masking keeps the first three characters and everything from the seventh on, so
        // 0702123456 becomes 070***3456.
        var masked = phone.SimNumber.Substring(0, 3) + "***" + phone.SimNumber.Substring(6);
        phone.Logged($"EVENT PageAppearing_EnterCodePage UserId=");
        phone.Logged($"Phonenumber={masked} Version=1.0.1");
    }

    [Fact]
    public async Task Toggles_come_from_the_server_and_unknown_ones_are_off()
    {
        var toggles = new TogglesService(Api.Client(_server), NullLogger<TogglesService>.Instance);
        Assert.True(await toggles.IsToggleEnabled("usePrivateToPrivate"));
        // A name the server does not know reads as off rather than throwing.
        Assert.False(await toggles.IsToggleEnabled("noSuchToggle"));
    }
}
