using System;
using System.Collections;
using System.Collections.Generic;

namespace Dravenor.Utilities.Extensions
{
	/// <summary>
	/// Wraps a Comparison delegate so it can be used wherever IComparer or the non-generic
	/// IComparer is expected.
	/// </summary>
	public class ComparisonComparer<T> : IComparer<T>, IComparer
	{
		/// <summary>
		/// The comparison.
		/// </summary>
		private readonly Comparison<T> m_comparison;

		/// <summary>
		/// Initializes a new instance of the <see cref="ComparisonComparer{T}"/> class.
		/// </summary>
		/// <param name="comparison">The comparison.</param>
		public ComparisonComparer(Comparison<T> comparison)
		{
			m_comparison = comparison;
		}

		/// <summary>
		/// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		/// <returns>Value Condition Less than zero <paramref name="x"/> is less than <paramref name="y"/>. Zero <paramref name="x"/> equals <paramref name="y"/>. Greater than zero <paramref name="x"/> is greater than <paramref name="y"/>.</returns>
		public int Compare(T x, T y)
		{
			return this.m_comparison(x, y);
		}

		/// <summary>
		/// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="o1">The first object to compare.</param>
		/// <param name="o2">The second object to compare.</param>
		/// <returns>Value Condition Less than zero <paramref name="o1"/> is less than <paramref name="o2"/>. Zero <paramref name="o1"/> equals <paramref name="o2"/>. Greater than zero <paramref name="o1"/> is greater than <paramref name="o2"/>.</returns>
		public int Compare(object o1, object o2)
		{
			// Casting throws InvalidCastException when an argument is not a T; null casts succeed
			// only for reference or nullable T.
			return this.m_comparison((T)o1, (T)o2);
		}
	}
}
