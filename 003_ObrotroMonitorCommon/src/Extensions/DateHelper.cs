using System;
using System.Globalization;

namespace Obrotro.Monitor.Common.Extensions
{
    /// <summary>
    /// A collection of helper methods to format DateTime strings
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// Converts a DateTime to a Json format string
        /// </summary>
        /// <param name="dateTime">The DateTime to convert to Json</param>
        /// <returns>A Json formatted string e.g. /Date(1240718400000)/</returns>
        public static string ToJsonString(this DateTime dateTime)
        {
            // The epoch is parsed with the current culture and then shifted by the local offset,
            // so the resulting milliseconds treat dateTime as local time.
            DateTime epoch = DateTime.Parse("1/1/1970");
            epoch          = epoch.ToLocalTime();
            TimeSpan t     = new TimeSpan(epoch.Ticks);
            dateTime       = dateTime.Subtract(t);
            long ticks     = dateTime.Ticks;
            // Integer division truncates toward zero, unlike the Math.Floor used in
            // ToJavaScriptTicks.
            ticks          = ticks / TimeSpan.TicksPerMillisecond;

            return "/Date(" + ticks + ")/";
        }

        /// <summary>
        /// Converts a DateTime to a Json format string
        /// </summary>
        /// <param name="dateTime">The DateTime to convert to Json</param>
        /// <returns>A Json formatted string e.g. /Date(1240718400000)/</returns>
        public static string ToJsonString(this DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                return dateTime.Value.ToJsonString();
            }

            // A missing value becomes the JSON literal null rather than an empty string.
            return "null";
        }

        /// <summary>
        /// Converts a DateTime to a JavaScript format ticks count
        /// </summary>
        /// <param name="dateTime">The DateTime to convert to JavaScript Ticks.</param>
        /// <returns>Returns a JavaScript formatted ticks number.</returns>
        public static long ToJavaScriptTicks(this DateTime dateTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1);
            epoch          = epoch.ToLocalTime();
            TimeSpan t     = new TimeSpan(epoch.Ticks);
            dateTime       = dateTime.Subtract(t);
            // Flooring rounds dates before the epoch downward. For example, 1.5 ms before the
            // epoch gives -2 rather than -1.
            long ticks     = System.Convert.ToInt64(Math.Floor(((double)dateTime.Ticks / TimeSpan.TicksPerMillisecond)));

            return ticks;
        }


        /// <summary>
        /// Converts a DateTime to a string using the invariant culture.
        /// </summary>
        /// <param name="dateTime">The DateTime to convert to a string.</param>
        /// <returns>Returns if the date is set, the date as an invariant culture string. Otherwise, an empty string.</returns>
        public static string EmptyOrValueAsString(this DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return string.Empty;
            }

            return dateTime.Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a TimeSpan to a string representing the invariant culture format of a TimeSpan.
        /// </summary>
        /// <param name="timeSpan">The TimeSpan to convert to a string.</param>
        /// <returns>Returns if the timeSpan is set, the TimeSpan as a string. Otherwise, an empty string.</returns>
        public static string EmptyOrValueAsString(this TimeSpan? timeSpan)
        {
            if (timeSpan == null)
            {
                return String.Empty;
            }

            // The "c" format is the constant invariant form, for example 1.02:03:04.
            return timeSpan.Value.ToString("c", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns true when either date is missing, or when the two dates are at least precision
        /// apart in either direction.
        /// </summary>
        public static bool ShouldValueBeUpdated(DateTime? dateTime1, DateTime? dateTime2, TimeSpan precision)
        {
            // if either date is null, treat as should update (e.g. we don't know if we already have the value)
            if (!dateTime1.HasValue || !dateTime2.HasValue)
            {
                return true;
            }

            // ensure dates are at least the given precision apart
            return ((dateTime1.HasValue && dateTime2.HasValue)
                    && ((dateTime1.Value.Subtract(dateTime2.Value).Duration() >= precision)));
        }

        /// <summary>
        /// The result is positive when date2 is later than date1. It returns 0 when either date is
        /// missing, which cannot be told apart from equal dates.
        /// </summary>
        public static double findDiffMS(DateTime? date1, DateTime? date2)
        {
            if (!date1.HasValue || !date2.HasValue)
            {
                return 0.0;
            }

            return (date2.Value - date1.Value).TotalMilliseconds;
        }
    }
}
