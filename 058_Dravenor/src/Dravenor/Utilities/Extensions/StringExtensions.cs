using System;
using System.Text;

namespace Dravenor.Utilities.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Replaces every occurrence of oldValue in str by newValue, comparing with the given comparison type
		/// (the String.Replace overload that .NET Framework lacks).
		/// </summary>
		public static string Replace(this string str, string oldValue, string newValue, StringComparison comparisonType)
		{
			if (oldValue == null)
				throw new ArgumentNullException(nameof(oldValue));
			if (oldValue.Length == 0)
				throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));

			int index = str.IndexOf(oldValue, comparisonType);
			if (index < 0)
				return str;

			var result = new StringBuilder(str.Length);
			int start = 0;
			while (index >= 0)
			{
				result.Append(str, start, index - start).Append(newValue);
				start = index + oldValue.Length;
				index = str.IndexOf(oldValue, start, comparisonType);
			}

			return result.Append(str, start, str.Length - start).ToString();
		}
	}
}
