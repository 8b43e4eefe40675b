/*
 * String helpers for null and blank checks and for cleaning, checking and formatting Swedish phone
 * numbers.
 */
using System;
using System.Text.RegularExpressions;

namespace RensaNor.App.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Matches +467 or 07, then one of 0, 2, 3, 6 or 9, then seven digits. "0701234567" and
        /// "+46701234567" match, but "0711234567" does not.
        /// </summary>
        private static string RegexPhone = @"^(([+]46)(7)|07)[02369](\d{7})$";

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool HasValue(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static string RemoveWhiteSpaces(this string value)
        {
            if (value == null)
                return value;

            return value.Replace(" ", "");
        }

        /// <summary>
        /// Strips spaces and hyphens; unlike RemoveWhiteSpaces it throws on null.
        /// </summary>
        public static string CleanPhoneNumber(this string value)
        {
            return value.RemoveWhiteSpaces().Replace("-", "");
        }

        public static bool IsSwedishMobilePhoneNumber(this string value)
        {
            if (value == null)
                return false;

            value = value.CleanPhoneNumber();

            // The 250 ms timeout makes a runaway match throw RegexMatchTimeoutException instead of
            // hanging.
            return Regex.IsMatch(value, RegexPhone, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
        }

        public static string RemoveInitialZero(this string value)
        {
            if (value?.Length >= 1 && value[0] == '0')
                return value.Substring(1);

            return value;
        }

        public static bool IsDigit(this string value)
        {
            // True for anything int.TryParse accepts, so "-5" counts, but digits past int range
            // such as "99999999999" do not.
            return int.TryParse(value, out int result);
        }

        public static string ToFormattedPhone(this string input)
        {
            if (input == null) return null;
            // "+46 70-123 45 67" becomes "0701234567" once non-digits are dropped. The Int64
            // conversion loses the leading zero and formats 701234567 as "70-123 45 67", and
            // re-adding the zero gives "070-123 45 67".
            input = input.Replace("+46", "0");
            input = input.Replace("0046", "0"); //replace international with swedish code
            var regex = new Regex(@"[^\d]");
            input = regex.Replace(input, "");
            if (input.Length > 0)
            {
                input = Convert.ToInt64(input).ToString("##-### ## ##");
                input = "0" + input;
            }
            return input;
        }
    }
}
