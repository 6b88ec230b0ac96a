using System;
using System.Linq;

namespace GfxStatusIndicator
{
    public class SplitSnapper
    {
        private Single[] snapPoints;
        public SplitSnapper(Single[] snapPoints)
        {
            this.snapPoints = snapPoints;
        }

        /// <summary>
        /// Returns the nearest snap point, and ties go to the lower one. Points must be sorted in
        /// ascending order. Example: 0.62 lies below the 0.65 midpoint, so it gives 0.6.
        /// </summary>
        public Single snap(Single fraction)
        {
            // Loops til the second to last snap point before the last
            for (int i = 0; i < snapPoints.Length - 1; i++)
            {
                // Check if fraction is between the current snap point and the next
                // If it is, check to see which it is closest to
                if (fraction <= (snapPoints[i] + snapPoints[(i + 1)]) / 2.0)
                {
                    return (Single)Math.Round((Double)snapPoints[i], 4);
                }
            }
            // Fractions past the last midpoint, including values above 1, snap to the last point.
            return snapPoints.Last();
        }
    }
}
