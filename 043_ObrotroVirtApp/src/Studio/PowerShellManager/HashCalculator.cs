using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// Launch parameters may carry a value hashed instead of in plain text: the hash of its UTF-16
    /// text (SHA-1 or SHA-256 by HashType), in Base64. The launcher finds the value again among
    /// the ones it knows; null when none matches.
    /// </summary>
    public static class HashCalculator
    {
        public static string FindMatch(string hashedValue, IEnumerable<string> candidates, HashType hashType)
        {
            if (hashType == HashType.None)
            {
                return candidates.FirstOrDefault(candidate => string.Equals(candidate, hashedValue, StringComparison.Ordinal));
            }
            using (HashAlgorithm algorithm = hashType == HashType.SHA1 ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
            {
                return candidates.FirstOrDefault(candidate =>
                    string.Equals(Convert.ToBase64String(algorithm.ComputeHash(Encoding.Unicode.GetBytes(candidate))), hashedValue, StringComparison.Ordinal));
            }
        }
    }
}
