/*
 * Holds one file hash as raw bytes plus its algorithm type and keeps the byte count consistent
 * with the type: 32 bytes for SHA256 and SHA256Flat, 20 for SHA1. Constructors and ordinary
 * setters go through ValidateHash. The serialization callbacks raise a flag that postpones the
 * check until all members are read. HashDataString gives a "0x"-prefixed, space-separated hex view
 * of the same bytes, and CompareTo orders hashes by type and then byte by byte.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    ///  General File Hash
    /// </summary>
    [Serializable]
    [DataContract]
    public class GeneralFileHash : IEquatable<GeneralFileHash>, IComparable<GeneralFileHash>
    {
        private const string HexadecimalPrefix = "0x";
        /// <summary>
        /// Expected byte counts: 256 / 8 = 32 for both SHA-256 forms and 160 / 8 = 20 for SHA-1.
        /// </summary>
        private const int SHA256DataLength = 256 / 8;
        private const int SHA256FlatDataLength = 256 / 8;
        private const int SHA1DataLength = 160 / 8;
        private byte[] _hash;
        /// <summary>
        /// True only between the OnDeserializing and OnDeserialized callbacks; it is not itself
        /// serialized.
        /// </summary>
        [NonSerialized]
        private bool _deserializing;
        #region Constructors
        internal GeneralFileHash()
        {
        }

        public GeneralFileHash(byte[] data)
            : this(GeneralFileHashType.SHA256, data) { }
        public GeneralFileHash(GeneralFileHashType type, byte[] data)
        {
            SetHash(type, data);
        }

        public GeneralFileHash(string data)
            : this(GeneralFileHashType.SHA256, data) { }
        public GeneralFileHash(GeneralFileHashType type, string data)
        {
            SetHash(type, HashDataFromString(data));
        }

        /// <summary>
        /// Copies the bytes into a new array so the copy does not share storage with the source's
        /// array.
        /// </summary>
        private GeneralFileHash(GeneralFileHash other)
        {
            var type = other.HashType;
            var hashCopy = new byte[other.Hash.Length];
            var i = 0;
            foreach (byte b in other.Hash)
            {
                hashCopy[i] = b;
                i++;
            }
            SetHash(type, hashCopy);
            SourceFileName = other.SourceFileName;
        }
        #endregion
        #region Properties
        [DataMember]
        public long IdHash { get; set; }

        [DataMember]
        public long IdCondition { get; set; }

        [DataMember]
        public GeneralFileHashType HashType { get; set; }

        [DataMember]
        public string HashDataString
        {
            get
            {
                // Needs a non-null hash, since the conversion iterates over the bytes.
                return HashDataToString(Hash);
            }
            set
            {
                // Uses the current HashType; during deserialization, which sets HashType after
                // this value, the length check waits until all members are set.
                if (_deserializing)
                    _hash = HashDataFromString(value);
                else
                    SetHash(HashType, HashDataFromString(value));
            }
        }

        [DataMember]
        public string SourceFileName { get; set; }

        [DataMember]
        public long SourceFileLength { get; set; }

        [DataMember]
        public byte[] Hash
        {
            get
            {
                return _hash;
            }
            set
            {
                // Both the check and the stored value use a fresh array from ToArray, so later
                // changes to the caller's array do not alter this hash.
                if (!_deserializing)
                    ValidateHash(HashType, value.ToArray());
                _hash = value.ToArray();
            }
        }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }
        #endregion

        #region Methods
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.HashType);
            sb.Append(' ');
            sb.Append(this.HashDataString);
            return sb.ToString();
        }

        public override int GetHashCode()
        {
            // XORs the type's hash code with each byte's hash code. The result ignores byte order,
            // so hashes whose bytes are permutations of each other get the same code.
            int hashCode = this.HashType.GetHashCode();
            foreach (byte b in Hash)
            {
                hashCode ^= b.GetHashCode();
            }

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            // An object of another type makes this cast throw InvalidCastException; only null
            // yields false.
            var other = (GeneralFileHash)obj;
            if (other == null)
            {
                return false;
            }

            return PolicyElement.Compare(this, other) == 0;
        }

        public bool Equals(GeneralFileHash other)
        {
            return PolicyElement.Compare(this, other) == 0;
        }

        public int CompareTo(GeneralFileHash other)
        {
            // Null sorts before any hash.
            if (other == null)
            {
                return 1;
            }

            int result = this.HashType.CompareTo(other.HashType);
            if (result != 0)
            {
                return result;
            }

            // Walks this hash's length; validated hashes of the same type have equal lengths.
            // Example: 01 02 against 01 03 differs at the second byte and returns a negative
            // number.
            int length = _hash.Length;
            var thisHash = _hash;
            var otherHash = other._hash;
            for (int i = 0; i < length; i++)
            {
                result = thisHash[i].CompareTo(otherHash[i]);
                if (result != 0)
                {
                    return result;
                }
            }

            return result;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _deserializing = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _deserializing = false;
            // The deferred length check runs here, once HashType and the bytes are both set; a
            // missing hash skips the check.
            if (_hash != null)
                ValidateHash(HashType, _hash);
        }

        private void SetHash(GeneralFileHashType type, byte[] data)
        {
            // Validation runs before assignment, so a rejected input leaves type and bytes
            // unchanged.
            ValidateHash(type, data);
            HashType = type;
            _hash = data;
        }

        private static void ValidateHash(GeneralFileHashType type, byte[] hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("hash");
            }

            // Types other than these three accept any non-null length.
            if ((type == GeneralFileHashType.SHA256 && hash.Length != SHA256DataLength)
                || (type == GeneralFileHashType.SHA256Flat && hash.Length != SHA256FlatDataLength)
                || (type == GeneralFileHashType.SHA1 && hash.Length != SHA1DataLength))
            {
                throw new InvalidPolicyElementException("Hash data is invalid");
            }
        }

        /// <summary>
        /// Converts a byte[] to a hexadecimal string.
        /// </summary>
        private static string HashDataToString(byte[] data)
        {
            // Example: bytes 0A and FF become "0x 0A FF".
            StringBuilder sb = new StringBuilder(HexadecimalPrefix);
            foreach (byte b in data)
            {
                sb.Append(string.Format(CultureInfo.InvariantCulture, " {0:X2}", b));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts a hexadecimal string to a byte[].
        /// </summary>
        private static byte[] HashDataFromString(string hexadecimalString)
        {
            // The prefix and the spaces written by HashDataToString are stripped, so its output
            // parses back here.
            string hs = hexadecimalString.StartsWith(HexadecimalPrefix, StringComparison.OrdinalIgnoreCase) 
                ? hexadecimalString.Substring(2) 
                : hexadecimalString;
            hs = hs.Replace(" ", string.Empty);
            // Example: "0x 0A FF" loses its prefix and spaces to become "0AFF", giving 2 bytes. An
            // odd trailing character is dropped by the division, and a non-hex pair makes
            // Convert.ToByte throw FormatException.
            int numBytes = hs.Length / 2;
            byte[] result = new byte[numBytes];
            for (int i = 0; i < numBytes; i++)
            {
                var current = hs.Substring(i * 2, 2);
                byte b = Convert.ToByte(current, 16);
                result[i] = b;
            }

            return result;
        }
        #endregion
    }

}
