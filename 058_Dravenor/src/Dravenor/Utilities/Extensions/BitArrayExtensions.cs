/*
 * Reverses the order of bits in a BitArray in place by swapping bit i with bit length-1-i.
 */
using System.Collections;

namespace Dravenor.Utilities.Extensions
{
	public static class BitArrayExtensions
	{
		/// <summary>
		/// Invert the array.
		/// </summary>
		/// <param name="array">Array.</param>
		/// <returns>Inverted array.</returns>
		public static BitArray Invert(this BitArray array)
		{
			int length = array.Length;
			// For an odd length such as 5, mid is 2, so the centre bit is not moved.
			int mid = (length/2);

			for (int i = 0; i < mid; i++)
			{
				bool bit = array[i];
				array[i] = array[length - i - 1];
				array[length - i - 1] = bit;
			}

			return array;
		}
	}
}
