namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Interval enumeration for use with the date libraries
    /// </summary>
    public enum DateInterval
    {
        /// <summary>
        /// The order of these members fixes their numeric values, so inserting a member shifts the
        /// values of the ones after it.
        /// </summary>
        Day,
        DayOfYear,
        Hour,
        Minute,
        Month,
        Quarter,
        Second,
        Weekday,
        WeekOfYear,
        Year
    }
}
