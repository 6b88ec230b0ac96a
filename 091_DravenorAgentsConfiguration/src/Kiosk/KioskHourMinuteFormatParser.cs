/*
 * Parses kiosk times written as hours:minutes into a TimeSpan, accepting hours 0 to 23 and minutes
 * 0 to 59; timeSpan is zero whenever false is returned.
 */
using System;

namespace Dravenor.Agents.Configuration.Kiosk
{
    public static class KioskHourMinuteFormatParser
    {
        public static bool TryParse(string value, out TimeSpan timeSpan)
        {
            timeSpan = new TimeSpan();

            if (string.IsNullOrWhiteSpace(value)) return false;

            if (!value.Contains(":")) return false;
            var hhmm = value.Split(':');

            // Examples: 7:05 gives 7 hours 5 minutes; 24:00 fails the range check; 12: fails
            // because the minute text is empty.
            if (int.TryParse(hhmm[0], out var hours) && int.TryParse(hhmm[1], out var minutes))
            {
                if (hours < 0 || minutes < 0 || hours > 23 || minutes > 59) return false;

                timeSpan = GetTime(hours, minutes);
                return true;
            }

            return false;
        }

        private static TimeSpan GetTime(int hours, int minutes)
        {
            try
            {
                return new TimeSpan(hours, minutes, 0);
            }
            catch (ArgumentException)
            {
                return new TimeSpan();
            }
        }
    }
}
