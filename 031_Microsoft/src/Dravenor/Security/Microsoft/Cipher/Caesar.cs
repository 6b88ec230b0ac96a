/*
 * Shifts every character code of a string up or down by a fixed amount, returning an empty string
 * on any failure.
 */
namespace Dravenor.Security.Microsoft.Cipher
{
	using System;

	public static class Caesar
	{
		public static string Encipher(string plainText, int shiftCount)
		{
			string result = string.Empty;
			try
			{
				char[] chars = new char[plainText.Length];
				for (int i = 0; i < plainText.Length; i++)
				{
					// 'a' with shift 1 becomes 'b'. A code outside 0 to 65535, or a null input,
					// throws, and the catch then returns the empty string.
					chars[i] = Convert.ToChar(Convert.ToInt32(Convert.ToChar(plainText[i])) + shiftCount);
				}
				result = new string(chars);
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static string Decipher(string cipherText, int shiftCount)
		{
			string result = string.Empty;
			try
			{
				char[] chars = new char[cipherText.Length];
				for (int i = 0; i < cipherText.Length; i++)
				{
					chars[i] = Convert.ToChar(Convert.ToInt32(Convert.ToChar(cipherText[i])) - shiftCount);
				}
				result = new string(chars);
			}
			catch (Exception)
			{
			}
			return result;
		}
	}
}
