/*
 * Pins down the phone number string extensions and the logger's masking with tables of inputs and
 * expected outputs, with no server involved. The cases cover the Swedish mobile rule: 07 or +467,
 * then one of the digits 0, 2, 3, 6 or 9, then seven digits. They also cover cleaning, display
 * formatting, zero removal, digit checks and masking.
 */
using RensaNor.App.Extensions;
using RensaNor.App.Services.Logging;
using Xunit;

namespace RensaNor.App.Tests;

public class PhoneNumberRulesTests
{
    [Theory]
    [InlineData("0701234567", true)]
    [InlineData("+46731234567", true)]
    [InlineData("070-123 45 67", true)]
    [InlineData("0711234567", false)]
    [InlineData("070123456", false)]
    [InlineData("07012345678", false)]
    [InlineData("0046701234567", false)]
    [InlineData(null, false)]
    public void A_swedish_mobile_number_is_07_or_plus467_then_0_2_3_6_or_9_and_seven_digits(string value, bool expected)
    {
        Assert.Equal(expected, value.IsSwedishMobilePhoneNumber());
    }

    [Fact]
    public void Cleaning_removes_spaces_and_dashes_only()
    {
        Assert.Equal("+46701234567", "+46 70-123 45 67".CleanPhoneNumber());
    }

    [Theory]
    [InlineData("0701234567", "070-123 45 67")]
    [InlineData("+46701234567", "070-123 45 67")]
    [InlineData("0046701234567", "070-123 45 67")]
    [InlineData("070 12-34 567", "070-123 45 67")]
    [InlineData("", "")]
    [InlineData(null, null)]
    public void Formatting_turns_the_international_prefix_into_a_zero_and_groups_the_digits(string value, string expected)
    {
        Assert.Equal(expected, value.ToFormattedPhone());
    }

    [Theory]
    [InlineData("0701", "701")]
    [InlineData("701", "701")]
    [InlineData(null, null)]
    public void Only_a_leading_zero_is_removed(string value, string expected)
    {
        Assert.Equal(expected, value.RemoveInitialZero());
    }

    [Theory]
    [InlineData("7", true)]
    [InlineData("x", false)]
    [InlineData("", false)]
    public void A_code_entry_accepts_digits_only(string value, bool expected)
    {
        Assert.Equal(expected, value.IsDigit());
    }

    [Theory]
    [InlineData("0701234567", "070***4567")]
    [InlineData("+46701234567", "+4670***4567")]
    [InlineData("12345", "12345")]
    [InlineData(null, null)]
    public void The_logger_masks_the_middle_of_swedish_mobile_numbers_only(string value, string expected)
    {
        // The logger keeps the prefix and the last four digits and stars out the middle, so
        // +46701234567 keeps +4670 and 4567; 12345 is not a mobile number and passes unmasked.
        Assert.Equal(expected, new AppCenterLogger("test", null).MaskPhonenumber(value));
    }
}
