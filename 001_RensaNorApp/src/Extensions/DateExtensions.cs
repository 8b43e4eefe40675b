/*
 * Reports whether a date falls on today's local calendar day by comparing year and day of year.
 */
using System;

namespace RensaNor.App.Extensions
{
    public static class DateExtensions
    {
        public static bool IsToday(this DateTime date)
        {
            if (date.Year != DateTime.Now.Year)
            {
                return false;
            }

            return date.DayOfYear == DateTime.Now.DayOfYear;
        }
    }
}
