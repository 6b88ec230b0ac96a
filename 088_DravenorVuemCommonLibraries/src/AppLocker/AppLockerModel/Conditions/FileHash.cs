/*
 * Holds one file digest with its algorithm and source file details, as the data-contract and
 * bulk-insert form of a hash entry. The constructors and the setters outside deserialization pass
 * data through ValidateHash. That check rejects null and requires 32 bytes for SHA256 and
 * SHA256Flat and 20 for SHA1. During data-contract deserialization the _deserializing flag turns
 * the check off, so HashType and the hash can arrive in either order; OnDeserialized then
 * validates once both are set. As text the hash is lowercase hex with a 0x prefix, and ordering
 * compares the algorithm first, then the bytes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.BulkGeneration;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions
{
    [DataContract]
    public partial class FileHash : IEquatable<FileHash>, IComparable<FileHash>, IBulkDataProviderBase<FileHash>
    {
        private const string HexadecimalPrefix = "0x";
        /// <summary>
        /// Expected digest lengths in bytes for each FileHashType. Types not listed in ValidateHash
        /// get no length check.
        /// </summary>
        private const int SHA256DataLength = 32;
        private const int SHA256FlatDataLength = 32;
        private const int SHA1DataLength = 20;

        private byte[] _hash;
        /// <summary>
        /// True only between the OnDeserializing and OnDeserialized callbacks.
        /// </summary>
        private bool _deserializing;

        #region Constructors

        /// <summary>
        /// Leaves the hash null until a setter assigns it.
        /// </summary>
        internal FileHash()
        {
        }

        /// <summary>
        /// Defaults to SHA256, so the data must be exactly 32 bytes. The caller's array is stored
        /// by reference, not copied.
        /// </summary>
        public FileHash(byte[] data)
            : this(FileHashType.SHA256, data)
        {
        }

        public FileHash(FileHashType type, byte[] data)
        {
            SetHash(type, data);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileHash"/> class.
        /// </summary>
        /// <param name="data">The SHA256 hash as a hexadecimal string.</param>
        public FileHash(string data)
            : this(FileHashType.SHA256, data)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileHash"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="data">The hash as a hexadecimal string.</param>
        public FileHash(FileHashType type, string data)
        {
            // The string may start with 0x in any case, and each pair of hex digits becomes one
            // byte, so a 64-digit SHA256 string yields 32 bytes.
            SetHash(type, HashDataFromString(data));
        }

        /// <summary>
        /// Copies the digest into a new array so the copy and the source don't share bytes. Only
        /// the type, digest, source name and source length are copied; the ids, RevisionId and
        /// Reserved01 keep their defaults.
        /// </summary>
        private FileHash(FileHash other)
        {
            FileHashType hashType = other.HashType;
            var hashData = new byte[other.Hash.Length];

            int i = 0;
            foreach (byte hashByte in other.Hash)
            {
                hashData[i] = hashByte; i++;
            }
            
            SetHash(hashType, hashData);

            SourceFileName = other.SourceFileName;
            SourceFileLength = other.SourceFileLength;
        }

        #endregion

        #region Properties

        [DataMember]
        public long IdHash { get; set; }

        [DataMember]
        public long IdCondition { get; set; }

        [DataMember]
        public FileHashType HashType { get; set; }

        /// <summary>
        /// Outside deserialization the setter validates against the current HashType, so HashType
        /// must be set before this value for a SHA1 hash to be accepted.
        /// </summary>
        [DataMember]
        public string HashDataString
        {
            get { return HashDataToString(Hash); }
            set
            {
                // While deserializing, the value is stored unchecked, and OnDeserialized validates
                // it afterwards.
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
            get { return _hash; }
            // Stores a copy made by ToArray rather than the caller's array. Outside
            // deserialization the value is checked against the current HashType, so that property
            // must be set first.
            set
            {
                if (!_deserializing)
                    ValidateHash(HashType, value.ToArray());
                _hash = value.ToArray();
            }
        }

        [DataMember]
        public long RevisionId { get; set; }

        [DataMember]
        public string Reserved01 { get; set; }

        /// <summary>
        /// Maps the DataTable columns built from this class's DataMember properties to destination
        /// columns. Hash is the only one renamed, to HashData.
        /// </summary>
        public static IEnumerable<SqlBulkCopyColumnMapping> TableMappings
        {
            get
            {
                yield return new SqlBulkCopyColumnMapping("IdHash", "IdHash");
                yield return new SqlBulkCopyColumnMapping("IdCondition", "IdCondition");
                yield return new SqlBulkCopyColumnMapping("HashType", "HashType");
                yield return new SqlBulkCopyColumnMapping("HashDataString", "HashDataString");
                yield return new SqlBulkCopyColumnMapping("SourceFileName", "SourceFileName");
                yield return new SqlBulkCopyColumnMapping("SourceFileLength", "SourceFileLength");
                yield return new SqlBulkCopyColumnMapping("Hash", "HashData");
                yield return new SqlBulkCopyColumnMapping("RevisionId", "RevisionId");
                yield return new SqlBulkCopyColumnMapping("Reserved01", "Reserved01");
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            var result = new StringBuilder();

            result.Append(HashType);
            result.Append(' ');
            result.Append(HashDataString);

            return result.ToString();
        }

        public override int GetHashCode()
        {
            int hashHashCode = HashType.GetHashCode();
            // XORs the hash codes of all bytes. Because XOR ignores order, digests that are
            // permutations of each other get the same hash code.
            int dataHasCcode = Hash.Aggregate(0, (current, hashByte) => current ^ hashByte.GetHashCode());

            return hashHashCode ^ dataHasCcode;
        }

        /// <summary>
        /// A null argument returns false. Otherwise equality is decided by PolicyElement.Compare
        /// returning 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (FileHash)obj;

            if (other == null)
            {
                return false;
            }

            return (PolicyElement.Compare(this, other) == 0);
        }

        public bool Equals(FileHash other)
        {
            return (PolicyElement.Compare(this, other) == 0);
        }

        /// <summary>
        /// Orders by HashType first, then byte by byte over this digest's length, and the first
        /// differing byte decides; identical bytes give 0. A null other makes this instance the
        /// greater.
        /// </summary>
        public int CompareTo(FileHash other)
        {
            if (other == null)
            {
                return 1;
            }

            int value = HashType.CompareTo(other.HashType);

            if (value != 0)
            {
                return value;
            }

            int length = _hash.Length;
            byte[] first = _hash;
            byte[] second = other._hash;

            for (int i = 0; i < length; i++)
            {
                value = first[i].CompareTo(second[i]);

                if (value != 0)
                {
                    return value;
                }
            }
            return value;
        }

        /// <summary>
        /// Wraps this instance in a provider that turns it into one DataRow for bulk copy.
        /// </summary>
        public BulkDataProviderBase<FileHash> GetDataTable()
        {
            return new FileHashBulkDataProvider(this);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _deserializing = true;
        }

        /// <summary>
        /// Clears the flag first, then validates the restored hash against the restored HashType. A
        /// missing hash is left unchecked.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _deserializing = false;
            if (_hash != null)
                ValidateHash(HashType, _hash);
        }

        /// <summary>
        /// Validation runs before either field changes, so a rejected call leaves the object
        /// unchanged. The array is stored by reference.
        /// </summary>
        private void SetHash(FileHashType type, byte[] data)
        {
            ValidateHash(type, data);
            HashType = type;
            _hash = data;
        }

        private static void ValidateHash(FileHashType type, byte[] hash)
        {
            if (hash == null)
                throw new ArgumentNullException("hash");

            if ((type == FileHashType.SHA256 && hash.Length != SHA256DataLength) ||
                (type == FileHashType.SHA256Flat && hash.Length != SHA256FlatDataLength) ||
                (type == FileHashType.SHA1 && hash.Length != SHA1DataLength))
                throw new InvalidPolicyElementException("Invalid FileHash Type and data length.");
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte after the 0x prefix. HashDataFromString accepts
        /// this form, so the string round-trips.
        /// </summary>
        private static string HashDataToString(ICollection<byte> data)
        {
            var hashString = new StringBuilder(HexadecimalPrefix);

            foreach (var dataByte in data)
            {
                hashString.Append(string.Format(CultureInfo.InvariantCulture, "{0:x2}", dataByte));
            }

            return hashString.ToString();
        }

        /// <summary>
        /// The byte count is the digit count halved and rounded down, so an odd trailing digit is
        /// ignored. Non-hex pairs make Convert.ToByte throw. For example, "0xA1ff" gives the bytes
        /// 0xA1 and 0xFF.
        /// </summary>
        private static byte[] HashDataFromString(string hexadecimalString)
        {
            string hashString = hexadecimalString.StartsWith(HexadecimalPrefix, StringComparison.OrdinalIgnoreCase) ? hexadecimalString.Substring(2) : hexadecimalString;             
            int numberOfChars = hashString.Length / 2;
            var dataBytes = new byte[numberOfChars];
            for (int i = 0; i < numberOfChars; i++)
            {
                var dataByte = Convert.ToByte(hashString.Substring(i * 2, 2), 16);
                dataBytes[i] = dataByte;
            }
            return dataBytes;
        }

        #endregion
    }
}
