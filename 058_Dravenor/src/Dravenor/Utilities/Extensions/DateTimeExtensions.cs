using System;

namespace Dravenor.Utilities.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Checks if specified date is in range by switching inclusive/non-inclusive
		/// </summary>
		public static bool IsInRange(this DateTime dateToCheck, DateTime startDate, DateTime endDate, bool inclusive = true)
		{
			if (!inclusive)
				return dateToCheck > startDate && dateToCheck < endDate;

			return dateToCheck >= startDate && dateToCheck <= endDate;
		}

		/// <summary>
		/// Checks if specified date is in range by switching inclusive/non-inclusive
		/// </summary>
		public static bool IsDateInRange(this DateTime dateToCheck, DateTime startDate, DateTime endDate, bool inclusive = true)
		{
			if (!inclusive)
				return dateToCheck.Date > startDate.Date && dateToCheck.Date < endDate.Date;

			return dateToCheck.Date >= startDate.Date && dateToCheck.Date <= endDate.Date;
		}
	}
}
