/*
 * Computes a digest of a file's contents with MD5, SHA-1, SHA-256 or SHA-512. Each public method
 * picks an algorithm type, GetHash creates a new instance of it, and ComputeHash streams the file
 * through a CryptoStream that feeds the algorithm, then converts its Hash with HexStringFromBytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Obrotro.Xaxd.Utils.Strings;

namespace Obrotro.Xaxd.Utils.Hash
{
    public static class FileHashing
    {
        public static string Md5(string path)
        {
            return GetHash<MD5CryptoServiceProvider>(path);
        }
        
        public static string Sha1(string path)
        {
            return GetHash<SHA1CryptoServiceProvider>(path);
        }

        public static string Sha256(string path)
        {
            return GetHash<SHA256CryptoServiceProvider>(path);
        }

        public static string Sha512(string path)
        {
            return GetHash<SHA512CryptoServiceProvider>(path);
        }

        private static string GetHash<T>(string path)
            where T : HashAlgorithm, new()
        {
            return ComputeHash(path, new T());
        }

        private static string ComputeHash<T>(string path, T cryptoServiceProvider)
            where T : HashAlgorithm, new()
        {

            // Null and empty paths both throw ArgumentNullException.
            if (string.IsNullOrEmpty(path))
            {
                throw new System.ArgumentNullException("path");
            }

            using (T provider = cryptoServiceProvider)
            {
                // FileShare.Read lets other readers open the file while hashing but blocks
                // writers.
                using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, cryptoServiceProvider, CryptoStreamMode.Read))
                    {
                        // Draining to end of stream (-1) pushes every byte through the algorithm
                        // and finalizes it, which fills Hash.
                        do
                        {
                        }
                        while (cryptoStream.ReadByte() != -1);
                        // Hash is read before the using blocks dispose the algorithm.
                        return cryptoServiceProvider.Hash.HexStringFromBytes();
                    }
                }
            }
        }
    }
}
