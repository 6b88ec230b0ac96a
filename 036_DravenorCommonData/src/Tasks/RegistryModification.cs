/*
 * Describes one registry change: the target key and value name, the operation and compare mode,
 * the value kind, and one typed storage field per kind. Value builds a string form from the field
 * that matches ValueType and caches it. Every typed setter, and any change of ValueType, clears
 * that cache so the next read rebuilds it. Value is not a data member, so a receiver rebuilds it
 * from the typed fields.
 */
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace Dravenor.Common.Data.Tasks
{
    [DataContract]
    public class RegistryModification
    {
        private Microsoft.Win32.RegistryValueKind _valueType;
        /// <summary>
        /// Cached result of Value; null means it must be rebuilt.
        /// </summary>
        private volatile string _value;
        private uint _valueDWord;
        private string _valueString;
        private ulong _valueQWord;
        private byte[] _valueBinary;

        public RegistryModification()
        {

        }

        [DataMember]
        public RegistryModificationType ModificationType { get; set; }

        [DataMember]
        public RegistryCompareOperation CompareOperation { get; set; }

        [DataMember]
        public string KeyName { get; set; }

        [DataMember]
        public string ValueName { get; set; }

        [DataMember]
        public Microsoft.Win32.RegistryValueKind ValueType
        {
            get { return _valueType; }

            set
            {
                // Setting the same kind again keeps the cache.
                if (value != _valueType)
                {
                    _value = null;
                    _valueType = value;
                }
            }
        }

        /// <summary>
        /// Gets the value of the ValueString property if the the Value Type is not DWord or QWord
        /// Other otherwise it returns the string representation of the numeric value.
        /// </summary>
        public string Value
        {
            get
            {
                if (_value == null)
                {
                    switch (ValueType)
                    {
                        case Microsoft.Win32.RegistryValueKind.DWord:
                            // Formatted with the calling thread's culture; for example, a DWord of
                            // 1024 gives "1024".
                            _value = ValueDWord.ToString(Thread.CurrentThread.CurrentCulture);
                            break;
                        case Microsoft.Win32.RegistryValueKind.QWord:
                            _value = ValueQWord.ToString(Thread.CurrentThread.CurrentCulture);
                            break;
                        case Microsoft.Win32.RegistryValueKind.Binary:
                            // Bytes are read as UTF-16 little-endian text; for example, 0x41 0x00
                            // gives "A", and an empty array gives an empty string.
                            _value = ValueBinary == null ? string.Empty : Encoding.Unicode.GetString(ValueBinary);
                            break;
                        case Microsoft.Win32.RegistryValueKind.String:
                        case Microsoft.Win32.RegistryValueKind.ExpandString:
                        case Microsoft.Win32.RegistryValueKind.MultiString:
                            _value = ValueString ?? string.Empty;
                            break;
                        default:
                            // Other kinds return ValueString as stored. It is null only if it was
                            // never set, because its setter turns null into an empty string.
                            _value = ValueString;
                            break;
                    }
                }

                return _value;
            }
        }

        [DataMember]
        public string ValueString
        {
            get { return _valueString; }

            set
            {
                _valueString = value ?? string.Empty;
                _value = null;
            }
        }

        [DataMember]
        public uint ValueDWord
        {
            get { return _valueDWord; }

            set
            {
                _valueDWord = value;
                _value = null;
            }
        }

        [DataMember]
        public ulong ValueQWord
        {
            get { return _valueQWord; }

            set
            {
                _valueQWord = value;
                _value = null;
            }
        }

        [DataMember]
        public byte[] ValueBinary
        {
            // Never returns null. An unset field yields a fresh empty array that is not stored, so
            // writes into it are lost.
            get { return _valueBinary ?? new byte[0]; }

            set
            {
                _valueBinary = value;
                _value = null;
            }
        }

    }
}
