/*
 * Registers a new phone process by its mobile number and checks that the code from the SMS event
 * is prefilled. It then checks that a wrong code fails before the right one reaches the ready
 * page.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace RensaNor.App.Tests;

[Collection(nameof(Server))]
public class RegisterTests
{
    private readonly Server _server;

    public RegisterTests(Server server) => _server = server;

    [Fact]
    public void A_mobile_number_is_registered_with_the_code_from_the_SMS()
    {
        using var phone = new PhoneProcess(_server);
        phone.Wait("Get started");
        phone.Tap("Get started");
        Steps.EnterNumber(phone);
        phone.Wait("Enter the code from the SMS = ");
        var code = Regex.Match(phone.Events, @">> sms .*?(\d{6})").Groups[1].Value;
        Assert.Contains("= " + code, phone.Screen);

        // Raises each digit by one modulo ten, so 123459 becomes 234560 and every digit differs
        // from the real code.
        var wrong = string.Concat(code.Select(c => (char)('0' + (c - '0' + 1) % 10)));
        phone.Type("Enter the code from the SMS", wrong);
        phone.Tap("Verify");
        phone.Wait("Verification failed");
        phone.Tap("OK");

        phone.Type("Enter the code from the SMS", code);
        phone.Tap("Verify");
        var screen = phone.Wait("You are registered");
        Assert.Contains("== ReadyToUsePage", screen);
        Assert.Contains("History", screen);
    }
}
