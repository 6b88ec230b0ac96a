using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Dravenor.Vuem.UiAgent
{
    internal class NativeMethods
    {
        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect,     // x-coordinate of upper-left corner
            int nTopRect,      // y-coordinate of upper-left corner
            int nRightRect,    // x-coordinate of lower-right corner
            int nBottomRect,   // y-coordinate of lower-right corner
            int nWidthEllipse, // width of ellipse
            int nHeightEllipse // height of ellipse
        );

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Builds a rounded-corner Region for a window from its bounds and corner ellipse size.
        /// </summary>
        public static Region CreateRoundRegion(Rectangle windowBounds, int ellipseSize)
        {

            // The +1 is needed because the right and bottom edges of CreateRoundRectRgn are
            // exclusive. Width and Height are used as the right and bottom, which is correct only
            // when X and Y are 0.
            IntPtr ptr = CreateRoundRectRgn(windowBounds.X, windowBounds.Y, windowBounds.Width + 1, windowBounds.Height + 1, ellipseSize, ellipseSize);
            Region region = Region.FromHrgn(ptr);
            // Region.FromHrgn copies the region, so the GDI handle is freed at once to avoid
            // leaking it.
            DeleteObject(ptr);

            return region;
        }
    }
}
