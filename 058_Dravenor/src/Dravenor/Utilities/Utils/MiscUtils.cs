using System;
using System.Collections.Generic;
using System.Management;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Additional helper utility class
    /// </summary>
    public static partial class MiscUtils
    {
        /// <summary>
        /// Enumerates the dates between the start and end dates passed in
        /// </summary>
        /// <param name="startDate">The start date</param>
        /// <param name="endDate">The end date</param>
        /// <returns>Returns a list of dates between the start and end dates</returns>
        public static IEnumerable<DateTime> EachDay(DateTime startDate, DateTime endDate)
        {
            // An equal start and end date are allowed and yield exactly one date.
            if (startDate > endDate)
            {
                // The check runs on the first MoveNext and not when EachDay is called, because the
                // method is an iterator.
                throw new ArgumentException("The date from cannot be greater than the date to");
            }

            // The time of day of startDate is kept; a start at 10:00 with an end at 09:00 on a
            // later day leaves out that last day.
            for (var currentDate = startDate; currentDate <= endDate; currentDate = currentDate.AddDays(1))
            {
                yield return currentDate;
            }
        }
    }
}
