/*
 * Produces and verifies 25-character keys drawn from the 36 symbols 0-9 and A-Z. MakeKey picks
 * four random seed values and passes them to the array overload of GenerateKey. That overload
 * fills the remaining 21 slots with fixed arithmetic on earlier slots and hashes the result
 * through two MD5 rounds and one SHA-1 round, each mixed with VuemValues strings. It then blends
 * that digest into every character after the fourth. TestKey turns only the first four characters
 * back into seeds, reruns the same generation and compares the strings, so generation must stay
 * deterministic for a given seed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// Marked obsolete with error set to true, so any code that references this class fails to
    /// compile.
    /// </summary>
    [Obsolete("Hash algorithms are obsolete.", error:true)]
    internal class AppKeyGenerator
    {
        /// <summary>
        /// Seeded from the tick count, so two generators created within the same tick produce the
        /// same seed sequence and therefore the same keys from MakeKey.
        /// </summary>
        private readonly Random _random = new Random(Environment.TickCount);

        public AppKeyGenerator() { }

        /// <summary>
        /// Expects a 25-element array whose first four entries are 0 to 35, and overwrites entries
        /// 4 to 24 in place, so the caller's array is changed. Every derived entry lands in 0..35
        /// because it is reduced modulo the 36-character set. Several entries read slots computed
        /// just before them: array[5] uses array[4], array[12] uses array[6] and array[22] uses
        /// array[9]. The order of the assignments is therefore part of the key format.
        /// </summary>
        private string GenerateKey(int[] array)
        {
            int[] cipheringKey;
            // Index i maps to the character with that value in base 36, so 10 is 'A' and 35 is
            // 'Z'. TestKey relies on this mapping to turn the first four characters back into
            // numbers.
            char[] charSet =
            {
                '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F',
                'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V',
                'W', 'X', 'Y', 'Z'
            };

            // Both constant tables are fixed inputs to the formulas below. Changing any entry
            // changes every key produced and makes previously issued keys fail TestKey.
            int[] primeNumber =
            {
                2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61, 67, 71, 73, 79,
                83, 89, 97
            };

            cipheringKey = new[]
            {
                2, 3, 5, 7, 11, 101, 131, 151, 181, 191, 313, 353, 373, 383, 727, 757, 787,
                797, 919, 929, 10301, 10501, 10601, 11311, 11411, 12421, 12721, 12821,
                13331, 13831, 13931, 14341, 14741, 15451, 15551, 16061, 16361, 16561,
                16661, 17471, 17971, 18181, 18481, 19391, 19891, 19991
            };

            string key2;
            string key3 = string.Empty;
            string key = key2 = string.Empty;

            array[4] = Math.Abs((array[0] * array[0] * array[3] + cipheringKey[1])*primeNumber[0] +
                                  42771 * ((array[0] + cipheringKey[21])%cipheringKey[16] + cipheringKey[11]))
                      %charSet.Length;

            array[5] = Math.Abs((array[0] * array[1] * array[4] + cipheringKey[12])*primeNumber[2] +
                                  145 * ((array[3] + cipheringKey[22])%cipheringKey[17] + cipheringKey[12]))
                      %charSet.Length;

            array[6] = Math.Abs((array[0] * array[2] * array[4] + cipheringKey[3])*primeNumber[9] +
                                  679 * ((array[2] + cipheringKey[23])%cipheringKey[18] + cipheringKey[13]))
                      %charSet.Length;

            array[7] = Math.Abs((array[0] * array[3] * array[1] + cipheringKey[13])*primeNumber[9] +
                                 1177 * ((array[4] + cipheringKey[23])%cipheringKey[18] + cipheringKey[13]))
                      %charSet.Length;

            array[8] = Math.Abs((array[1] * array[0] * array[1] + cipheringKey[4])*primeNumber[8] +
                                  55722 * ((array[1] + cipheringKey[24])%cipheringKey[19] + cipheringKey[14]))
                      %charSet.Length;

            array[9] = Math.Abs((array[1] * array[1] * array[0] + cipheringKey[5])*primeNumber[6] +
                                  75026 * ((array[4] + cipheringKey[0])%cipheringKey[20] + cipheringKey[15]))
                      %charSet.Length;

            array[10] = Math.Abs((array[1] * array[2] * array[3] + cipheringKey[26])*primeNumber[5] +
                                   927 * ((array[0] + cipheringKey[1])%cipheringKey[21] + cipheringKey[16]))
                       %charSet.Length;

            array[11] = Math.Abs((array[1] * array[3] * array[4] + cipheringKey[7])*primeNumber[4] +
                                   4738 * ((array[2] + cipheringKey[2])%cipheringKey[22] + cipheringKey[17]))
                       %charSet.Length;

            array[12] = Math.Abs((array[2] * array[0] * array[6] + cipheringKey[8])*primeNumber[3] +
                                   2779 * ((array[6] + cipheringKey[3])%cipheringKey[23] + cipheringKey[18]))
                       %charSet.Length;

            array[13] = Math.Abs((array[2] * array[1] * array[3] + cipheringKey[19])*primeNumber[7] +
                                   356 * ((array[3] + cipheringKey[4])%cipheringKey[24] + cipheringKey[19]))
                       %charSet.Length;

            array[14] = Math.Abs((array[2] * array[2] * array[8] + cipheringKey[10])*primeNumber[1] +
                                   422 * ((array[4] + cipheringKey[7])%cipheringKey[6] + cipheringKey[20]))
                       %charSet.Length;

            array[15] = Math.Abs((array[2] * array[3] * array[1] + cipheringKey[11])*primeNumber[10] +
                                   33 * ((array[9] + cipheringKey[6])%cipheringKey[1] + cipheringKey[21]))
                       %charSet.Length;

            array[16] = Math.Abs((array[3] * array[0] * array[3] + cipheringKey[12])*primeNumber[22] +
                                  73 * ((array[8] + cipheringKey[7])%cipheringKey[2] + cipheringKey[22]))
                       %charSet.Length;

            array[17] = Math.Abs((array[3] * array[1] * array[3] + cipheringKey[23])*primeNumber[11] +
                                  63 * ((array[7] + cipheringKey[8])%cipheringKey[3] + cipheringKey[23]))
                       %charSet.Length;

            array[18] = Math.Abs((array[3] * array[2] * array[2] + cipheringKey[14])*primeNumber[23] +
                                  56 * ((array[4] + cipheringKey[9])%cipheringKey[4] + cipheringKey[24]))
                       %charSet.Length;

            array[19] = Math.Abs((array[3] * array[3] * array[4] + cipheringKey[13])*primeNumber[19] +
                                  89 * ((array[3] + cipheringKey[10])%cipheringKey[5] + cipheringKey[0]))
                       %charSet.Length;

            array[20] = Math.Abs((array[4] * array[0] * array[3] + cipheringKey[16])*primeNumber[18] +
                                  17 * ((array[8] + cipheringKey[11])%cipheringKey[6] + cipheringKey[1]))
                       %charSet.Length;

            array[21] = Math.Abs((array[5] * array[3] * array[1] + cipheringKey[7])*primeNumber[12] +
                                 441 * ((array[6] + cipheringKey[12])%cipheringKey[7] + cipheringKey[2]))
                       %charSet.Length;

            array[22] = Math.Abs((array[6] * array[2] * array[9] + cipheringKey[18])*primeNumber[15] +
                                  99 * ((array[5] + cipheringKey[13])%cipheringKey[7] + cipheringKey[3]))
                       %charSet.Length;

            array[23] = Math.Abs((array[7] * array[1] * array[1] + cipheringKey[19])*primeNumber[12] +
                                  83 * ((array[7] + cipheringKey[14])%cipheringKey[9] + cipheringKey[4]))
                       %charSet.Length;

            array[24] = Math.Abs((array[8] * array[0] * array[0] + cipheringKey[11])*primeNumber[24] +
                                  14 * ((array[3] + cipheringKey[15])%cipheringKey[10] + cipheringKey[5]))
                       %charSet.Length;

            // key is the plain 25-character rendering of the filled array. It feeds the hash
            // chain, and its character codes are reused in the final mix.
            foreach (int i in array)
            {
                key += charSet[i];
            }

            // Each round hashes a VuemValues string prefixed to the previous hex output. The final
            // SHA-1 gives 40 uppercase hex characters, so key2[i] exists for every i up to 24.
            key2 = GenerateKey(VuemValues.PrivateKeyBrokerMonitoring + key);
            key2 = GenerateKey(VuemValues.GuidBrokerMonitoring + key2);
            key2 = GenerateSHA1(VuemValues.PublicKeyBrokerMonitoring + key2);

            // The seeds are written unchanged as the first four characters, which is what lets
            // TestKey recover them from a key.
            for (int i = 0; i < 4; i++)
            {
                key3 += charSet[array[i]];
            }
            for (int i = 4; i < 25; i++)
            {
                // Mixes the slot value, the character code of the same slot in key and the
                // character code of the digest's hex digit, then reduces modulo 36. For example,
                // slot value 20 ('K', code 75) with digest digit 'A' (code 65) gives (20+75)*65 =
                // 6175, and 6175 % 36 = 19, which is 'J'.
                key3 += charSet[((array[i] + key[i])*key2[i])%36];
            }

            return key3.ToUpper();
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input with MD5 and returns 32 uppercase hex digits, two
        /// per byte.
        /// </summary>
        private string GenerateKey(string key)
        {
            var md5 = MD5.Create();
            byte[] bytesToHash = Encoding.ASCII.GetBytes(key);
            byte[] hash = md5.ComputeHash(bytesToHash);
            StringBuilder hashString = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                hashString.Append(hash[i].ToString("X2"));
            }
            return hashString.ToString();
        }

        /// <summary>
        /// Returns the SHA-1 digest as 40 uppercase hex digits. Unlike the MD5 helper, it encodes
        /// the input with Encoding.Default.
        /// </summary>
        private string GenerateSHA1(string key)
        {
            var sha1Hasher = new SHA1CryptoServiceProvider();
            byte[] hashData = Encoding.Default.GetBytes(key);
            byte[] hashedData = sha1Hasher.ComputeHash(hashData);
            string hashOutput = string.Empty;
            foreach (byte b in hashedData)
            {
                hashOutput += string.Format(@"{0:X2}", b);
            }
            return hashOutput;
        }

        /// <summary>
        /// Only the first four slots are random, each 1 to 35 from Next(35)+1, so a seed character
        /// is never '0'. GenerateKey derives the other 21 slots.
        /// </summary>
        public string MakeKey()
        {
            int[] array = new int[25];
            for (int i = 0; i < (4); i++)
            {
                array[i] = _random.Next(35) + 1;
            }
            return GenerateKey(array);
        }

        /// <summary>
        /// Upper-cases the candidate and rejects any length other than 25. It then decodes the
        /// first four characters back to seed values and accepts the key only if regenerating from
        /// those seeds gives the identical string. For example, a key starting 7K2B yields seeds 7,
        /// 20, 2 and 11.
        /// </summary>
        public bool TestKey(string key)
        {
            int[] array = new int[25];

            key = key.ToUpper();
            if (key.Length == 25)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (char.IsLetter(key[i]))
                    {
                        // Letters A to Z have codes 65 to 90, so subtracting 55 gives 10 to 35,
                        // matching their positions in charSet.
                        array[i] = key[i] - 55;
                    }
                    else
                    {
                        array[i] = Convert.ToInt32(key[i].ToString());
                    }
                }
                return key == GenerateKey(array); 
            }

            return false;
        }
    }
}
