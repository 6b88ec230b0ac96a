using System;
using System.Net;

namespace Dravenor.Vuem.Agent.Filters.Controllers
{
    /// <summary>
    /// An IP address that can be compared byte by byte with others of the same family, for the
    /// IP range conditions.
    /// </summary>
    public class ComparableIPAddress : IComparable<ComparableIPAddress>
    {
        private readonly byte[] _bytes;

        public ComparableIPAddress(string address) : this(IPAddress.Parse(address.Trim()).GetAddressBytes())
        {
        }

        public ComparableIPAddress(byte[] addressBytes)
        {
            _bytes = addressBytes;
        }

        /// <summary>
        /// Compares the addresses as unsigned big-endian numbers. Addresses of different
        /// families (IPv4 against IPv6) throw ArgumentOutOfRangeException.
        /// </summary>
        public int CompareTo(ComparableIPAddress other)
        {
            if (other._bytes.Length != _bytes.Length)
                throw new ArgumentOutOfRangeException(nameof(other), $"{this} and {other} are not of the same address family");

            for (var i = 0; i < _bytes.Length; i++)
            {
                if (_bytes[i] != other._bytes[i])
                    return _bytes[i].CompareTo(other._bytes[i]);
            }
            return 0;
        }

        /// <summary>
        /// True when the address lies between the two bounds, both included.
        /// </summary>
        public bool IsInRange(ComparableIPAddress rangeStart, ComparableIPAddress rangeEnd)
        {
            return CompareTo(rangeStart) >= 0 && CompareTo(rangeEnd) <= 0;
        }

        public override string ToString()
        {
            return new IPAddress(_bytes).ToString();
        }
    }
}
