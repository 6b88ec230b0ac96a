using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Conditions
{
    /// <summary>
    ///     Wrapper class for a file hash.
    /// </summary>
    [DataContract]
    public partial class FileHash : IEquatable<FileHash>, IComparable<FileHash>, IBulkDataProviderBase<FileHash>
    {
        #region Instance Variables

        private const string HexadecimalPrefix = "0x";

        /// <summary>
        /// SHA256 and SHA256Flat both require 32 bytes; SHA1 requires 20. Other types pass any
        /// length.
        /// </summary>
        private const int SHA256DataLength = 32;

        private const int SHA256FlatDataLength = 32;

        private const int SHA1DataLength = 20;

        private byte[] _hash;

        private bool _deserializing;

        #endregion Instance Variables

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHash" /> class.
        /// </summary>
        internal FileHash()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHash" /> class.
        /// </summary>
        /// <param name="data">The hash for the file.</param>
        public FileHash(byte[] data)
            : this(FileHashType.SHA256, data)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHash" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">The hash.</param>
        public FileHash(FileHashType type, byte[] data)
        {
            // Validation runs before any state is set, so an invalid hash leaves nothing
            // half-assigned.
            SetHash(type, data);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHash" /> class.
        /// </summary>
        /// <param name="data">The hash.</param>
        public FileHash(string data)
            : this(FileHashType.SHA256, data)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHash" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">The hash.</param>
        public FileHash(FileHashType type, string data)
        {
            // Hex text is parsed before validation. For example, "0xAB…" with 64 hex digits gives
            // 32 bytes, which suits SHA256.
            SetHash(type, HashDataFromString(data));
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FileHash" /> class.
        /// </summary>
        /// <param name="other">The other instance to copy data from.</param>
        private FileHash(FileHash other)
        {
            var hash = other.HashType;
            // Copies the bytes into a new array so the copy shares no array with the source.
            var newHash = new byte[other.Hash.Length];
            var index = 0;
            foreach (var hashByte in other.Hash)
            {
                newHash[index] = hashByte;
                index++;
            }

            SetHash(hash, newHash);
            SourceFileName = other.SourceFileName;
        }

        #endregion Constructors

        /// <summary>
        /// Gets or sets the identifier hash.
        /// </summary>
        /// <value>
        /// The identifier hash.
        /// </value>
        [DataMember]
        public long IdHash { get; set; }

        /// <summary>
        /// Gets or sets the identifier condition.
        /// </summary>
        /// <value>
        /// The identifier condition.
        /// </value>
        [DataMember]
        public long IdCondition { get; set; }

        /// <summary>
        ///     Gets or sets the type of the hash.
        /// </summary>
        /// <value>
        ///     The type of the hash.
        /// </value>
        [DataMember]
        public FileHashType HashType { get; set; }

        /// <summary>
        ///     Gets or sets the hash data as a hexadecimal string.
        /// </summary>
        /// <value>
        ///     The hash data string.
        /// </value>
        [DataMember]
        public string HashDataString
        {
            get
            {
                return HashDataToString(Hash);
            }

            set
            {
                // Validated against the current HashType. During deserialization, which sets
                // HashType after this property, the check waits until all members are set.
                if (_deserializing)
                    _hash = HashDataFromString(value);
                else
                    SetHash(HashType, HashDataFromString(value));
            }
        }

        /// <summary>
        ///     Gets or sets the name of source file associated with the calculated hash.
        /// </summary>
        /// <value>
        ///     The name of the source file.
        /// </value>
        [DataMember]
        public string SourceFileName { get; set; }

        /// <summary>
        ///     Gets or sets the hash.
        /// </summary>
        /// <value>
        ///     The hash.
        /// </value>
        [DataMember]
        public byte[] Hash
        {
            get
            {
                return _hash;
            }

            set
            {
                // Both validation and storage use a copy, so later changes to the caller's array
                // do not reach the stored hash.
                if (!_deserializing)
                    ValidateHash(HashType, value.ToArray());
                _hash = value.ToArray();
            }
        }

        /// <summary>
        ///     Gets or sets the revision ID.
        /// </summary>
        /// <value>
        ///     The revision ID.
        /// </value>
        [DataMember]
        public long RevisionId { get; set; }

        /// <summary>
        ///     Gets or sets the reserved 01 data.
        /// </summary>
        /// <value>
        ///     The reserved 01 data.
        /// </value>
        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Gets an enumerable of mappings of WemPrivilegeMgmtRule properties to the appropriate data table column name order.
        /// </summary>
        public static IEnumerable<SqlBulkCopyColumnMapping> TableMappings
        {
            get
            {
                // Returns an empty list, so no explicit bulk-copy column mappings are supplied.
                return new List<SqlBulkCopyColumnMapping> {};
            }
        }

        #region Public Methods

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(HashType);
            sb.Append(' ');
            sb.Append(HashDataString);

            return sb.ToString();
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        ///     A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Byte hashes are XORed, so byte order does not affect the result and equal byte pairs
            // cancel. The code stays consistent with equality, just with many collisions.
            var hash = HashType.GetHashCode();

            var hashDataHash = 0;
            foreach (var data in Hash)
            {
                hashDataHash ^= data.GetHashCode();
            }

            return hash ^ hashDataHash;
        }

        /// <summary>
        ///     Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A non-FileHash argument throws InvalidCastException here instead of returning false.
            var other = (FileHash)obj;
            if (other == null)
            {
                return false;
            }

            // Equality is delegated to the policy library's comparer, not to CompareTo below.
            return PolicyElement.Compare(this, other) == 0;
        }

        /// <summary>
        ///     Determines whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">The other object.</param>
        /// <returns>
        ///     <c>true</c> if the current object is equal to <paramref name="other" />; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(FileHash other)
        {
            return PolicyElement.Compare(this, other) == 0;
        }

        /// <summary>
        ///     Compares the current instance with another object of the same type and returns an integer that indicates whether the
        ///     current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        ///     A 32-bit signed integer that indicates the relative order of the objects being compared. The return value has these
        ///     meanings:
        ///     Value
        ///     Meaning
        ///     Less than zero
        ///     This instance precedes <paramref name="other" /> in the sort order.
        ///     Zero
        ///     This instance occurs in the same position in the sort order as <paramref name="other" />.
        ///     Greater than zero
        ///     This instance follows <paramref name="other" /> in the sort order.
        /// </returns>
        public int CompareTo(FileHash other)
        {
            if (other == null)
            {
                return 1;
            }

            // Orders by hash type first, then byte by byte.
            var result = HashType.CompareTo(other.HashType);
            if (result == 0)
            {
                // Only this instance's length is looped over. This is sound for SHA types of equal
                // type because validation fixes the length; a shorter other array throws
                // IndexOutOfRange.
                var hashLength = _hash.Length;
                var hash1 = _hash;
                var hash2 = other._hash;

                for (var i = 0; i < hashLength; i++)
                {
                    result = hash1[i].CompareTo(hash2[i]);
                    if (result != 0)
                    {
                        break;
                    }
                }
            }

            return result;
        }
        
        public BulkDataProviderBase<FileHash> GetDataTable()
        {
            return new FileHashBulkDataProvider(this);
        }
        #endregion Public Methods

        #region My Methods

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _deserializing = true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _deserializing = false;
            if (_hash != null)
                ValidateHash(HashType, _hash);
        }

        /// <summary>
        ///     Sets the hash data.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">The hash.</param>
        private void SetHash(FileHashType type, byte[] data)
        {
            ValidateHash(type, data);
            HashType = type;
            _hash = data;
        }

        /// <summary>
        ///     Validates the hash data.
        /// </summary>
        /// <param name="type">The type of the data.</param>
        /// <param name="hash">The hash.</param>
        private static void ValidateHash(FileHashType type, byte[] hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("hash");
            }

            // The && and || precedence makes each line a separate type-and-length pair.
            if (type == FileHashType.SHA256 && hash.Length != SHA256DataLength ||
                type == FileHashType.SHA256Flat && hash.Length != SHA256FlatDataLength ||
                type == FileHashType.SHA1 && hash.Length != SHA1DataLength)
            {
                throw new InvalidPolicyElementException("Hash data is invalid for the specified hash type.");
            }
        }

        /// <summary>
        ///     Converts the hash data into a hexadecimal string representation.
        /// </summary>
        /// <param name="data">The hash.</param>
        /// <returns>A hexadecimal representative string for the hash data.</returns>
        private static string HashDataToString(ICollection<byte> data)
        {
            var sb = new StringBuilder(HexadecimalPrefix);

            foreach (var value in data)
            {
                // Lowercase and two digits per byte. For example, 0x0A becomes "0a", so the output
                // is "0x" plus 2n characters.
                sb.Append(string.Format(CultureInfo.InvariantCulture, "{0:x2}", value));
            }

            return sb.ToString();
        }

        /// <summary>
        ///     Converts a string of hexadecimal to the byte type.
        /// </summary>
        /// <param name="hexadecimalString">The string of hexadecimal type.</param>
        /// <returns>An array bytes.</returns>
        private static byte[] HashDataFromString(string hexadecimalString)
        {
            // The "0x" prefix is optional and case-insensitive.
            var hexStr = hexadecimalString.StartsWith(HexadecimalPrefix, StringComparison.OrdinalIgnoreCase)
                             ? hexadecimalString.Substring(2)
                             : hexadecimalString;
            // An odd trailing digit is ignored; for example, "abc" gives one byte, 0xAB. Non-hex
            // characters throw FormatException.
            var length = hexStr.Length / 2;

            var hashData = new byte[length];
            for (var i = 0; i < length; i++)
            {
                var converted = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
                hashData[i] = converted;
            }

            return hashData;
        }

        #endregion My Methods
    }
}
