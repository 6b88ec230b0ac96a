/*
 * Represents an axis-aligned segment in normalized 0–1 layout coordinates, with its endpoints
 * stored in ascending order. It is keyed by orientation and its fixed coordinate, so lines can be
 * tested for equality and ordered along their own axis.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GfxStatusIndicator
{
    /** A split line is made up of 2 points p1 and p2
     * where p1 and p2 are of either same y axis positions or same x axis position
     **/ 
    public class SplitLine : IEquatable<SplitLine>, IComparable<SplitLine>
    {
        /// <summary>
        /// Holds the orientation plus the shared coordinate: x for vertical lines, y for horizontal
        /// ones. For example, (0.5,0)-(0.5,1) gives Vertical, 0.5.
        /// </summary>
        public SplitLineKey Key { get; }
        public PointF Point1 { get; private set; }
        public PointF Point2 { get; private set; }
        public SplitLine(PointF p1, PointF p2)
        {
            // The checks run in order: identical points, then the 0–1 range, then alignment. A
            // diagonal segment reaches the final throw.
            if (p1 == p2)
            {
                throw new ArgumentException("Two identical points do not specify a line");
            }
            if (!isPointValid(p1) || !isPointValid(p2))
            {
                throw new ArgumentException("Points are not valid");
            }
            if (p1.X == p2.X)
            {
                // Orders the points by Y so Point1 is the top end; (0.5,1) and (0.5,0) give Point1
                // (0.5,0).
                Point1 = p1.Y < p2.Y ? p1 : p2;
                Point2 = p1.Y < p2.Y ? p2 : p1;
                Key = new SplitLineKey(Orientation.Vertical, p1.X);
            }
            else if (p1.Y == p2.Y)
            {
                Point1 = p1.X < p2.X ? p1 : p2;
                Point2 = p1.X < p2.X ? p2 : p1;
                Key = new SplitLineKey(Orientation.Horizontal, p1.Y);
            }                
            else
            {
                throw new ArgumentException("Specified line is neither horizontal nor vertical");
            }
        }

        public override int GetHashCode()
        {
            // Equal lines have equal keys and endpoints, so this XOR gives them equal hashes.
            return Key.GetHashCode() ^ Point1.GetHashCode() ^ Point2.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is SplitLine && Equals((SplitLine)obj);
        }

        public bool Equals(SplitLine line)
        {
            // The key fraction is not compared directly, because the ordered endpoints already fix
            // it.
            return Key.Orientation == line.Key.Orientation && Point1 == line.Point1 && Point2 == line.Point2;
        }

        public int CompareTo(SplitLine line)
        {
            // Sorts only along this line's own axis. Horizontal segments starting at x 0.2 and 0.4
            // compare as -1, and different heights are ignored.
            if (Key.Orientation == Orientation.Horizontal)
            {
                return Point1.X == line.Point1.X ? Point2.X.CompareTo(line.Point2.X) : Point1.X.CompareTo(line.Point1.X);
            }
            else
            {
                return Point1.Y == line.Point1.Y ? Point2.Y.CompareTo(line.Point2.Y) : Point1.Y.CompareTo(line.Point1.Y);
            }
        }

        private bool isPointValid (PointF p)
        {
            // Both bounds are inclusive, so 0.0 and 1.0 are valid coordinates.
            return (p.X >= 0.0 && p.X <= 1.0) && (p.Y >= 0.0 && p.Y <= 1.0);
        }
    }
}
