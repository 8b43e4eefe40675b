/*
 * Drives a phone process against the shared test server to check organization codes. An unknown
 * code shows an error, and a known one connects; signing in then offers both the organization and
 * its partner. A second case connects while the profile has no work account, and expects the
 * register page to keep the entered code and show no alert.
 */
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class OrganizationTests
{
    private readonly Server _server;

    public OrganizationTests(Server server) => _server = server;

    [Fact]
    public void An_organization_and_its_partner_are_connected_with_its_code()
    {
        using var phone = new PhoneProcess(_server);
        Steps.ConnectOrganization(phone, "NOSUCHORG");
        phone.Wait("No organization was found for the code.");
        phone.Tap("Close");

        phone.Type("Enter organization code", "KOMMUN");
        phone.Tap("Next");
        phone.Wait("You are now connected to Norrby kommun");
        phone.Tap("Identify yourself");
        var popup = phone.Wait("== popup SelectAuthPopup");
        Assert.Contains("tap Norrby kommun", popup);
        Assert.Contains("tap On behalf of / Bemanning AB", popup);
    }

    [Fact]
    public void A_cancelled_sign_in_leaves_the_register_page_as_it_was()
    {
        using var phone = new PhoneProcess(_server, profile: new { workAccount = (object)null });
        Steps.ConnectOrganization(phone, "VCNORR");
        phone.Run("wait == ReadyToUsePage 2");
        var screen = phone.Run("show");
        Assert.Contains("== RegisterPage", screen);
        Assert.Contains("entry Enter organization code = VCNORR", screen);
        Assert.DoesNotContain("== alert", screen);
    }
}
