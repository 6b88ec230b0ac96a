/*
 * Wraps TripleDESCryptoServiceProvider with one fixed key and IV. Byte arrays are encrypted and
 * decrypted directly, and strings as UTF-8 text carried in Base64.
 */
namespace Dravenor.Security.Microsoft.Crypto
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	public class TripleDESHelper
	{
		private byte[] key;

		private byte[] iv;

		/// <summary>
		/// Shared by all calls. Each call builds a new encryptor or decryptor from it with the
		/// stored key and IV, using the provider's default mode and padding.
		/// </summary>
		private TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();

		private UTF8Encoding encoding = new UTF8Encoding();

		public TripleDESHelper(byte[] key, byte[] iv)
		{
			this.key = key;
			this.iv = iv;
		}

		public byte[] Encrypt(byte[] input)
		{
			return Transform(input, provider.CreateEncryptor(key, iv));
		}

		public byte[] Decrypt(byte[] input)
		{
			return Transform(input, provider.CreateDecryptor(key, iv));
		}

		public string Encrypt(string text)
		{
			byte[] bytes = encoding.GetBytes(text);
			return Convert.ToBase64String(Transform(bytes, provider.CreateEncryptor(key, iv)));
		}

		public string Decrypt(string text)
		{
			// Throws FormatException when the text is not valid Base64.
			byte[] input = Convert.FromBase64String(text);
			byte[] bytes = Transform(input, provider.CreateDecryptor(key, iv));
			return encoding.GetString(bytes);
		}

		private byte[] Transform(byte[] bytes, ICryptoTransform cryptoTransform)
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
			cryptoStream.Write(bytes, 0, bytes.Length);
			// Writes the final padded block. Without it, the last block would not reach
			// memoryStream.
			cryptoStream.FlushFinalBlock();
			memoryStream.Position = 0L;
			byte[] result = memoryStream.ToArray();
			memoryStream.Close();
			cryptoStream.Close();
			return result;
		}
	}
}
