/*
 * Issues and redeems single-use tokens kept in one process-wide set. NewToken draws 32 random
 * bytes, encodes them as a 44-character Base64 string and records it. Validate succeeds once for
 * each issued token and then removes it, so a second call with the same token fails. All access to
 * the set happens under one lock. A token that is never validated stays in the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Dravenor.Vuem.Common.Libraries
{
    public static class OneTimeTokenHelper
    {
        private static readonly object syncHelper = new object();
        private static readonly HashSet<string> tokenSet = new HashSet<string>();
        private static readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

        public static string NewToken
        {
            get
            {
                while (true)
                {
                    var buffer = new byte[32];
                    rng.GetBytes(buffer);
                    var token = Convert.ToBase64String(buffer);

                    lock (syncHelper)
                    {
                        // If the new token matches one that is still outstanding, continue
                        // releases the lock and the loop draws again.
                        if (tokenSet.Contains(token))
                        {
                            continue;
                        }
                        tokenSet.Add(token);
                    }
                    return token;
                }
                
            }
        }

        public static bool Validate(string token)
        {
            // A null or empty token is rejected without taking the lock.
            if (string.IsNullOrEmpty(token))
                return false;
            lock (syncHelper)
            {
                if (!tokenSet.Contains(token))
                    return false;
                tokenSet.Remove(token);
                return true;
            }
        }
    }
}
