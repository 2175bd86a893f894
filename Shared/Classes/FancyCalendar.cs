using System;

namespace Shared.Classes
{
    /// <summary>
    /// Tells whether today is in a holiday season (for seasonal icons): Christmas (December 20
    /// to 26), New Year (December 31 to January 2) and Easter (Good Friday to Easter Monday).
    /// </summary>
    public static class FancyCalendar
    {
        public static bool IsChristmas()
        {
            return IsChristmas(DateTime.Today);
        }

        public static bool IsNewYear()
        {
            return IsNewYear(DateTime.Today);
        }

        public static bool IsEaster()
        {
            return IsEaster(DateTime.Today);
        }

        public static bool IsChristmas(DateTime date)
        {
            return date.Month == 12 && date.Day >= 20 && date.Day <= 26;
        }

        public static bool IsNewYear(DateTime date)
        {
            return (date.Month == 12 && date.Day == 31) || (date.Month == 1 && date.Day <= 2);
        }

        public static bool IsEaster(DateTime date)
        {
            DateTime easter = EasterSunday(date.Year);
            return date.Date >= easter.AddDays(-2) && date.Date <= easter.AddDays(1);
        }

        /// <summary>Easter Sunday of the year (Gregorian calendar, anonymous computus).</summary>
        public static DateTime EasterSunday(int year)
        {
            int a = year % 19;
            int b = year / 100;
            int c = year % 100;
            int d = b / 4;
            int e = b % 4;
            int f = (b + 8) / 25;
            int g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4;
            int k = c % 4;
            int l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31;
            int day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
