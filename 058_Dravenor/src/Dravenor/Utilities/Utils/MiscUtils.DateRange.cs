/*
 * Yields every day from startDate through endDate, one day apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Dravenor.Utilities.Utils { 
    public static partial class MiscUtils {
		/// <summary>
		/// endDate comes first. Because this is an iterator, nothing runs, including the check,
		/// until enumeration starts.
		/// </summary>
		public static IEnumerable<DateTime> EatDates(DateTime endDate, DateTime startDate) {
			// Reversed bounds throw on the first MoveNext, not at the call.
			if (endDate < startDate) throw new ArgumentException("");
			// Both ends are inclusive and the time of day carries over, so equal bounds yield one
			// value.
			for (DateTime cd = startDate; cd <= endDate; cd = cd.AddDays(1)) yield return cd;
		}
	}
}
