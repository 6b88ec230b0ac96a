/*
 * Builds a hash without changing itself: each Hash returns a new value equal to 31 times the
 * previous one plus the item's hash, starting from 17.
 */
namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// Chained hash builder: HashCode.Start.Hash(a).Hash(b), then cast or assigned to int.
    /// </summary>
    public struct HashCode
    {
        private readonly int _value;

        private HashCode(int value)
        {
            _value = value;
        }

        public static HashCode Start
        {
            get { return new HashCode(17); }
        }

        public HashCode Hash<T>(T obj)
        {
            unchecked
            {
                // Unchecked lets the product wrap, and a null item adds 0, so Start.Hash(null)
                // gives 17*31 = 527.
                return new HashCode(_value * 31 + (obj == null ? 0 : obj.GetHashCode()));
            }
        }

        public static implicit operator int(HashCode hashCode)
        {
            return hashCode._value;
        }
    }
}
