/*
 * Encrypts and decrypts byte arrays and files in 8-byte blocks, with the same file handling,
 * progress reporting and cancel behaviour as AesFileCipher. Each block is wrapped in a BitArray
 * and passed to cu in Encrypt or to cv in Decrypt, and the result is copied back into bytes. The
 * key is compared with cs as a string, and cu is called with the key only when they differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;

internal sealed class DesFileCipher : LegacyCipherBase, IFileCipher
{
	private ProgressHandler progressHandler;

	/// <summary>
	/// One instance serves all calls. A handler that sets Cancel ends the block loop and makes the
	/// file methods delete the output.
	/// </summary>
	private ProgressEventArgs progressArgs = new ProgressEventArgs();

	public DesFileCipher()
	{
		cu();
	}

	public void AddProgress(ProgressHandler value)
	{
		// Lock-free subscribe. If another thread swapped the field first, CompareExchange returns
		// that newer value and the loop recombines from it.
		ProgressHandler currentHandler = progressHandler;
		ProgressHandler expectedHandler;
		do
		{
			expectedHandler = currentHandler;
			ProgressHandler updatedHandler = (ProgressHandler)Delegate.Combine(expectedHandler, value);
			currentHandler = Interlocked.CompareExchange(ref progressHandler, updatedHandler, expectedHandler);
		}
		while (currentHandler != expectedHandler);
	}

	public void RemoveProgress(ProgressHandler value)
	{
		ProgressHandler currentHandler = progressHandler;
		ProgressHandler expectedHandler;
		do
		{
			expectedHandler = currentHandler;
			ProgressHandler updatedHandler = (ProgressHandler)Delegate.Remove(expectedHandler, value);
			currentHandler = Interlocked.CompareExchange(ref progressHandler, updatedHandler, expectedHandler);
		}
		while (currentHandler != expectedHandler);
	}

	public void EncryptFile(string inputFile, string outputFile, string key)
	{
		FileStream inputStream = null;
		FileStream outputStream = null;
		try
		{
			inputStream = new FileStream(inputFile, FileMode.Open);
			outputStream = new FileStream(outputFile, FileMode.Create);
			byte[] inputBytes = new byte[inputStream.Length];
			inputStream.Read(inputBytes, 0, inputBytes.Length);
			byte[] encryptedBytes = Encrypt(inputBytes, key);
			outputStream.Write(encryptedBytes, 0, encryptedBytes.Length);
		}
		finally
		{
			if (inputStream != null)
			{
				inputStream.Close();
			}
			if (outputStream != null)
			{
				outputStream.Close();
			}
			// Checked after both Close calls so the output file is released. Cancel holds the
			// value left by the Encrypt or Decrypt call that just ran.
			if (progressArgs.Cancel)
			{
				File.Delete(outputFile);
			}
		}
	}

	public void DecryptFile(string inputFile, string outputFile, string key)
	{
		FileStream inputStream = null;
		FileStream outputStream = null;
		try
		{
			inputStream = new FileStream(inputFile, FileMode.Open);
			outputStream = new FileStream(outputFile, FileMode.Create);
			byte[] inputBytes = new byte[inputStream.Length];
			inputStream.Read(inputBytes, 0, inputBytes.Length);
			byte[] decryptedBytes = Decrypt(inputBytes, key);
			outputStream.Write(decryptedBytes, 0, decryptedBytes.Length);
		}
		finally
		{
			if (inputStream != null)
			{
				inputStream.Close();
			}
			if (outputStream != null)
			{
				outputStream.Close();
			}
			if (progressArgs.Cancel)
			{
				File.Delete(outputFile);
			}
		}
	}

	public byte[] Encrypt(byte[] bytesToEncrypt, string encryptionKey)
	{
		// Plain string comparison, so repeated calls with one key skip the call to cu(key).
		if (cs != encryptionKey)
		{
			cu(encryptionKey);
		}
		progressArgs.Cancel = false;
		byte[] block = new byte[8];
		byte[] transformedBlock = new byte[8];
		// Rounds up to a multiple of 8: 13 bytes give 16, and 16 give 16.
		byte[] output = new byte[bytesToEncrypt.Length + ((bytesToEncrypt.Length % 8 != 0) ? (8 - bytesToEncrypt.Length % 8) : 0)];
		int blockCount = bytesToEncrypt.Length / 8;
		for (int i = 0; i < blockCount; i++)
		{
			Array.Copy(bytesToEncrypt, i * 8, block, 0, 8);
			// new BitArray(block) holds 64 bits, with the lowest bit of each byte first. The
			// result of cu is copied back as bytes into transformedBlock and then placed at offset
			// i*8.
			cu(new BitArray(block)).CopyTo(transformedBlock, 0);
			Array.Copy(transformedBlock, 0, output, i * 8, 8);
			// For 3 blocks, percent takes 0, 33 and 66. Each value is reported only if it differs
			// from the last Percent, and 100 is reported after the loop.
			int percent = i * 100 / blockCount;
			if (progressArgs.Percent != percent && progressHandler != null)
			{
				progressArgs.Percent = percent;
				progressHandler(this, progressArgs);
				if (progressArgs.Cancel)
				{
					break;
				}
			}
		}
		int remainder = bytesToEncrypt.Length % 8;
		if (remainder > 0)
		{
			// A fresh zeroed block pads the tail. For 13 bytes, bytes 8 to 12 plus three zeros go
			// through cu into output bytes 8 to 15.
			block = new byte[8];
			Array.Copy(bytesToEncrypt, bytesToEncrypt.Length - remainder, block, 0, remainder);
			cu(new BitArray(block)).CopyTo(transformedBlock, 0);
			Array.Copy(transformedBlock, 0, output, output.Length - 8, 8);
		}
		progressArgs.Percent = 100;
		if (progressHandler != null)
		{
			progressHandler(this, progressArgs);
		}
		return output;
	}

	public byte[] Decrypt(byte[] bytesToDecrypt, string encryptionKey)
	{
		if (cs != encryptionKey)
		{
			cu(encryptionKey);
		}
		progressArgs.Cancel = false;
		byte[] block = new byte[8];
		byte[] transformedBlock = new byte[8];
		byte[] output = new byte[bytesToDecrypt.Length + ((bytesToDecrypt.Length % 8 != 0) ? (8 - bytesToDecrypt.Length % 8) : 0)];
		int blockCount = bytesToDecrypt.Length / 8;
		for (int i = 0; i < blockCount; i++)
		{
			Array.Copy(bytesToDecrypt, i * 8, block, 0, 8);
			// Mirrors Encrypt with cv in place of cu, so the decrypted length is also rounded up
			// to 8.
			cv(new BitArray(block)).CopyTo(transformedBlock, 0);
			Array.Copy(transformedBlock, 0, output, i * 8, 8);
			int percent = i * 100 / blockCount;
			if (progressArgs.Percent != percent && progressHandler != null)
			{
				progressArgs.Percent = percent;
				progressHandler(this, progressArgs);
				if (progressArgs.Cancel)
				{
					break;
				}
			}
		}
		int remainder = bytesToDecrypt.Length % 8;
		if (remainder > 0)
		{
			block = new byte[8];
			Array.Copy(bytesToDecrypt, bytesToDecrypt.Length - remainder, block, 0, remainder);
			cv(new BitArray(block)).CopyTo(transformedBlock, 0);
			Array.Copy(transformedBlock, 0, output, output.Length - 8, 8);
		}
		progressArgs.Percent = 100;
		if (progressHandler != null)
		{
			progressHandler(this, progressArgs);
		}
		return output;
	}
}
