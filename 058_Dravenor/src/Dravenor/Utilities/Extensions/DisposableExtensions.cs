using System;
using System.Collections.Generic;

namespace Dravenor.Utilities.Extensions
{
	public static class DisposableExtensions
	{
		/// <summary>
		/// Executes a func and disposes of the item after it finishes
		/// </summary>
		/// <param name="func">The func to run</param>
		/// <returns>The return value of the func</returns>
		public static IEnumerable<TResult> DoAndDispose<T, TResult>(this T item, Func<T, TResult> func)
			where T : class, IDisposable
		{
			// The func runs and the item is disposed immediately; the single result is returned
			// in a sequence.
			using (item)
			{
				return new[] { func(item) };
			}
		}

		/// <summary>
		/// Executes a func over each item in the collection and disposes of the item after it finishes
		/// </summary>
		/// <param name="func">The func to run</param>
		/// <returns>The return values of the executions</returns>
		public static IEnumerable<TResult> DoAndDispose<T, TResult>(this IEnumerable<T> items, Func<T, TResult> func)
			where T : class, IDisposable
		{
			// Evaluation is lazy: nothing runs until enumeration, and each item is disposed before
			// the next one is produced.
			foreach (T item in items)
			{
				using (item)
				{
					yield return func(item);
				}
			}
		}
	}
}
