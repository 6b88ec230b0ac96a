/*
 * Pairs a split line's orientation with its fixed coordinate, giving value equality and hashing
 * over both fields.
 */
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    public struct SplitLineKey
    {
        // A structure is used instead of enum to support comparing orientation and fraction together.
        public Orientation Orientation { get; }
        public float Fraction { get; }

        public SplitLineKey(Orientation orientation, float fraction)
        {
            Orientation = orientation;
            Fraction = fraction;
        }

        public override int GetHashCode()
        {
            // Both fields feed the XOR, so equal keys hash equally.
            return Fraction.GetHashCode() ^ Orientation.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is SplitLineKey)
            {
                SplitLineKey k = (SplitLineKey)obj;

                // The float comparison is exact, so 0.5 and 0.50001 are different keys.
                return Orientation == k.Orientation && Fraction == k.Fraction;
            }
            else
            {
                return false;
            }
        }
    }
}
