/*
 * Turns an expiration choice into a local deadline, and turns a deadline back into a count of days
 * remaining.
 */
using System;

namespace JalvaRa.Utils
{
    public static class FileExpiration
    {

        public static DateTime ToDateTime(this LinkAcessExpiration exp)
        {
            return GetExpirationDate(exp);
        }

        /// <summary>
        /// take an expiration enum value and return the date when everything should be expired
        /// </summary>
        static public DateTime GetExpirationDate(LinkAcessExpiration exp)
        {
            // Offsets are added to the current local time, so the result keeps today's time of
            // day. Any value not listed falls back to one month.
            DateTime dt = DateTime.Now;
            switch (exp)
            {
                case LinkAcessExpiration.Never:
                    dt = DateTime.MaxValue;
                    break;
                case LinkAcessExpiration.OneYear:
                    dt = dt.AddYears(1);
                    break;
                case LinkAcessExpiration.SixMonths:
                    dt = dt.AddMonths(6);
                    break;
                case LinkAcessExpiration.ThreeMonths:
                    dt = dt.AddMonths(3);
                    break;
                case LinkAcessExpiration.OneMonth:
                    dt = dt.AddMonths(1);
                    break;
                case LinkAcessExpiration.OneWeek:
                    dt = dt.AddDays(7);
                    break;
                case LinkAcessExpiration.ThreeDays:
                    dt = dt.AddDays(3);
                    break;
                case LinkAcessExpiration.OneDay:
                    dt = dt.AddDays(1);
                    break;
                default:
                    dt = dt.AddMonths(1);
                    break;
            }
            return dt;
        }

        static public int GetExpirationDays(DateTime expirationDate)
        {
            // MaxValue, which GetExpirationDate returns for Never, and MinValue both map to -1
            // rather than to a day count.
            if (expirationDate == DateTime.MaxValue ||
                expirationDate == DateTime.MinValue)
            {
                return -1;
            }

            // Math.Round rounds halves to even: 2.5 days left gives 2 and 3.5 gives 4. A deadline
            // already passed gives a negative number.
            return (int) Math.Round((expirationDate - DateTime.Now).TotalDays);
        }

    }


}
