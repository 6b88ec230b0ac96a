using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;

internal sealed class AesFileCipher : CipherBase, IFileCipher
{
	private ProgressHandler progressHandler;

	private ProgressEventArgs progressArgs = new ProgressEventArgs();

	public AesFileCipher()
	{
		bm();
	}

	public void AddProgress(ProgressHandler value)
	{
		ProgressHandler progressChangedEventHandler = progressHandler;
		ProgressHandler progressChangedEventHandler2;
		do
		{
			progressChangedEventHandler2 = progressChangedEventHandler;
			ProgressHandler value2 = (ProgressHandler)Delegate.Combine(progressChangedEventHandler2, value);
			progressChangedEventHandler = Interlocked.CompareExchange(ref progressHandler, value2, progressChangedEventHandler2);
		}
		while (progressChangedEventHandler != progressChangedEventHandler2);
	}

	public void RemoveProgress(ProgressHandler value)
	{
		ProgressHandler progressChangedEventHandler = progressHandler;
		ProgressHandler progressChangedEventHandler2;
		do
		{
			progressChangedEventHandler2 = progressChangedEventHandler;
			ProgressHandler value2 = (ProgressHandler)Delegate.Remove(progressChangedEventHandler2, value);
			progressChangedEventHandler = Interlocked.CompareExchange(ref progressHandler, value2, progressChangedEventHandler2);
		}
		while (progressChangedEventHandler != progressChangedEventHandler2);
	}

	public void EncryptFile(string inputFile, string outputFile, string key)
	{
		FileStream fileStream = null;
		FileStream fileStream2 = null;
		try
		{
			fileStream = new FileStream(inputFile, FileMode.Open);
			fileStream2 = new FileStream(outputFile, FileMode.Create);
			byte[] array = new byte[fileStream.Length];
			fileStream.Read(array, 0, array.Length);
			byte[] array2 = Encrypt(array, key);
			fileStream2.Write(array2, 0, array2.Length);
		}
		finally
		{
			if (fileStream != null)
			{
				fileStream.Close();
			}
			if (fileStream2 != null)
			{
				fileStream2.Close();
			}
			if (progressArgs.Cancel)
			{
				File.Delete(outputFile);
			}
		}
	}

	public void DecryptFile(string inputFile, string outputFile, string key)
	{
		FileStream fileStream = null;
		FileStream fileStream2 = null;
		try
		{
			fileStream = new FileStream(inputFile, FileMode.Open);
			fileStream2 = new FileStream(outputFile, FileMode.Create);
			byte[] array = new byte[fileStream.Length];
			fileStream.Read(array, 0, array.Length);
			byte[] array2 = Decrypt(array, key);
			fileStream2.Write(array2, 0, array2.Length);
		}
		finally
		{
			if (fileStream != null)
			{
				fileStream.Close();
			}
			if (fileStream2 != null)
			{
				fileStream2.Close();
			}
			if (progressArgs.Cancel)
			{
				File.Delete(outputFile);
			}
		}
	}

	public byte[] Encrypt(byte[] bytesToEncrypt, string encryptionKey)
	{
		if (bj == null)
		{
			bm(encryptionKey);
		}
		else if (Encoding.ASCII.GetString(bj, 0, bj.Length) != encryptionKey)
		{
			bm(encryptionKey);
		}
		progressArgs.Cancel = false;
		byte[] array = new byte[16];
		byte[] array2 = new byte[bytesToEncrypt.Length + ((bytesToEncrypt.Length % 16 != 0) ? (16 - bytesToEncrypt.Length % 16) : 0)];
		int num = bytesToEncrypt.Length / 16;
		for (int i = 0; i < num; i++)
		{
			Array.Copy(bytesToEncrypt, i * 16, array, 0, 16);
			Array.Copy(bm(array), 0, array2, i * 16, 16);
			int num2 = i * 100 / num;
			if (progressArgs.Percent != num2 && progressHandler != null)
			{
				progressArgs.Percent = num2;
				progressHandler(this, progressArgs);
				if (progressArgs.Cancel)
				{
					break;
				}
			}
		}
		int num3 = bytesToEncrypt.Length % 16;
		if (num3 > 0)
		{
			array = new byte[16];
			Array.Copy(bytesToEncrypt, bytesToEncrypt.Length - num3, array, 0, num3);
			Array.Copy(bm(array), 0, array2, array2.Length - 16, 16);
		}
		progressArgs.Percent = 100;
		if (progressHandler != null)
		{
			progressHandler(this, progressArgs);
		}
		return array2;
	}

	public byte[] Decrypt(byte[] bytesToDecrypt, string encryptionKey)
	{
		if (bj == null)
		{
			bm(encryptionKey);
		}
		else if (Encoding.ASCII.GetString(bj, 0, bj.Length) != encryptionKey)
		{
			bm(encryptionKey);
		}
		progressArgs.Cancel = false;
		byte[] array = new byte[16];
		byte[] array2 = new byte[bytesToDecrypt.Length + ((bytesToDecrypt.Length % 16 != 0) ? (16 - bytesToDecrypt.Length % 16) : 0)];
		int num = bytesToDecrypt.Length / 16;
		for (int i = 0; i < num; i++)
		{
			Array.Copy(bytesToDecrypt, i * 16, array, 0, 16);
			Array.Copy(bn(array), 0, array2, i * 16, 16);
			int num2 = i * 100 / num;
			if (progressArgs.Percent != num2 && progressHandler != null)
			{
				progressArgs.Percent = num2;
				progressHandler(this, progressArgs);
				if (progressArgs.Cancel)
				{
					break;
				}
			}
		}
		int num3 = bytesToDecrypt.Length % 16;
		if (num3 > 0)
		{
			array = new byte[16];
			Array.Copy(bytesToDecrypt, bytesToDecrypt.Length - num3, array, 0, num3);
			Array.Copy(bn(array), 0, array2, array2.Length - 16, 16);
		}
		progressArgs.Percent = 100;
		if (progressHandler != null)
		{
			progressHandler(this, progressArgs);
		}
		return array2;
	}
}
