using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Obrotro.Xaxd.Utils.Strings;

namespace Obrotro.Xaxd.Utils.Hash
{
    /// <summary>
    /// Hex digests of objects, either via DataContractSerializer (raw) or via JSON with properties
    /// ordered by name (deterministic).
    /// </summary>
    public static class ObjectHashExtensions
    {
        private static readonly JsonSerializerSettings SerializerSettings =
            new JsonSerializerSettings { ContractResolver = new OrderedContractResolver() };

        /// <summary>
        /// Returns a hex encoded string of a raw instance object. This method should NOT
        /// be used if you need deterministic hashing.
        /// </summary>
        public static string GetHash<T>(this object instance) where T : HashAlgorithm, new()
        {
            return ComputeHash(instance, new T());
        }

        /// <summary>
        /// Returns a hex encoded string of a JSON serialized instance object. This method
        /// should be used if you need deterministic hashing.
        /// </summary>
        public static string GetJsonHash<T>(this object instance) where T : HashAlgorithm, new()
        {
            return ComputeJsonHash(instance, new T());
        }

        public static string GetKeyedHash<T>(this object instance, byte[] key)
            where T : KeyedHashAlgorithm, new()
        {
            // The key is set before hashing; KeyedHashAlgorithm throws if it is null, and
            // different keys yield different digests for the same object.
            var keyedAlgorithm = new T { Key = key };
            return ComputeHash(instance, keyedAlgorithm);
        }

        public static string GetKeyedJsonHash<T>(this object instance, byte[] key)
            where T : KeyedHashAlgorithm, new()
        {
            var keyedAlgorithm = new T { Key = key };
            return ComputeJsonHash(instance, keyedAlgorithm);
        }

        #region MD5

        /// <summary>
        /// Returns a hex encoded string of a raw instance MD5 hashed object. This method should NOT
        /// be used if you need deterministic hashing.
        /// </summary>
        public static string GetMD5Hash(this object instance)
        {
            return GetHash<MD5CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Returns a hex encoded string of a JSON serialized instance MD5 hashed object. This method
        /// should be used if you need deterministic hashing.
        /// </summary>
        public static string GetJsonMD5Hash(this object instance)
        {
            return GetJsonHash<MD5CryptoServiceProvider>(instance);
        }

        #endregion
        #region SHA1

        /// <summary>
        /// Returns a hex encoded string of a raw instance SHA1 hashed object. This method should NOT
        /// be used if you need deterministic hashing.
        /// </summary>
        public static string GetSHA1Hash(this object instance)
        {
            return GetHash<SHA1CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Returns a hex encoded string of a JSON serialized instance SHA1 hashed object. This method
        /// should be used if you need deterministic hashing.
        /// </summary>
        public static string GetJsonSHA1Hash(this object instance)
        {
            return GetJsonHash<SHA1CryptoServiceProvider>(instance);
        }

        #endregion
        #region SHA256

        /// <summary>
        /// Returns a hex encoded string of a raw instance SHA256 hashed object. This method should NOT
        /// be used if you need deterministic hashing.
        /// </summary>
        public static string GetSHA256Hash(this object instance)
        {
            return GetHash<SHA256CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Returns a hex encoded string of a JSON serialized instance SHA256 hashed object. This method
        /// should be used if you need deterministic hashing.
        /// </summary>
        public static string GetJsonSHA256Hash(this object instance)
        {
            return GetJsonHash<SHA256CryptoServiceProvider>(instance);
        }

        #endregion
        #region SHA512

        /// <summary>
        /// Returns a hex encoded string of a raw instance SHA512 hashed object. This method should NOT
        /// be used if you need deterministic hashing.
        /// </summary>
        public static string GetSHA512Hash(this object instance)
        {
            return GetHash<SHA512CryptoServiceProvider>(instance);
        }

        /// <summary>
        /// Returns a hex encoded string of a JSON serialized instance SHA512 hashed object. This method
        /// should be used if you need deterministic hashing.
        /// </summary>
        public static string GetJsonSHA512Hash(this object instance)
        {
            return GetJsonHash<SHA512CryptoServiceProvider>(instance);
        }

        #endregion

        private static string ComputeHash<T>(object instance, T cryptoServiceProvider) where T : HashAlgorithm, new()
        {
            // Null is rejected because neither serialization path can produce bytes for it.
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            byte[] hash = null;

            using (T provider = cryptoServiceProvider)
            {
                DataContractSerializer serializer;
                // Strings are hashed as their UTF-8 bytes rather than through
                // DataContractSerializer, so "abc" hashes the same here as in ComputeJsonHash's
                // byte encoding of plain text.
                if (!(instance is string))
                {
                    // The serializer is built from the runtime type, so two equal values of
                    // different derived types produce different bytes and different hashes.
                    serializer = new DataContractSerializer(instance.GetType());
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        serializer.WriteObject(memoryStream, instance);
                        // ToArray copies the full written buffer regardless of the stream position
                        // left by WriteObject.
                        hash = cryptoServiceProvider.ComputeHash(memoryStream.ToArray());
                    }
                }
                else
                {
                    string value = instance as string;
                    hash = cryptoServiceProvider.ComputeHash(Encoding.UTF8.GetBytes(value));
                }

                return hash.HexStringFromBytes();
            }
        }

        /// <summary>
        /// JSON path: property order is fixed by OrderedContractResolver, so equal property values
        /// give equal hashes across runs.
        /// </summary>
        private static string ComputeJsonHash<T>(object instance, T cryptoServiceProvider) where T : HashAlgorithm, new()
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // The algorithm passed in is disposed here, so callers must not reuse it after this
            // returns.
            using (T hasher = cryptoServiceProvider)
            {
                // Formatting.None keeps whitespace out of the hashed text, so indentation settings
                // cannot change the digest.
                var json = JsonConvert.SerializeObject(instance, Formatting.None, SerializerSettings);
                return hasher.ComputeHash(Encoding.UTF8.GetBytes(json)).HexStringFromBytes();
            }
        }

        private sealed class OrderedContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Sorting properties by name makes the JSON text independent of declaration or
                // reflection order, so objects with the same property values always serialize
                // identically; a property renamed with JsonProperty sorts by its JSON name.
                return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();
            }
        }
    }
}
