using System;
using System.Globalization;

namespace NORVELOR.Helpers
{
    /// <summary>
    /// Dates as text for display.
    /// </summary>
    public static class DateFormatter
    {
        /// <summary>
        /// format is a .NET date format string ("d" is the short date); the device's culture
        /// decides the wording and order.
        /// </summary>
        public static string StringFromDate(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
