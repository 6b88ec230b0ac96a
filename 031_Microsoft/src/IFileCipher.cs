/// <summary>
/// File and byte-array encryption with a string key, implemented by both block cipher classes.
/// </summary>
internal interface IFileCipher
{
	void DecryptFile(string inputFile, string outputFile, string key);

	void EncryptFile(string inputFile, string outputFile, string key);

	byte[] Decrypt(byte[] data, string key);

	byte[] Encrypt(byte[] data, string key);
}
