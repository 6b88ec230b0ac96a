using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Dravenor.Utilities.Microsoft.Windows.Icons_Helpers
{
    /// <summary>Small drawing helpers for application icons.</summary>
    public static class ImageTools
    {
        /// <summary>
        /// A copy of image with overlay drawn in its bottom-right corner, at the overlay's own
        /// size but never larger than the image.
        /// </summary>
        public static Image OverlayImage(Image image, Image overlay)
        {
            var result = new Bitmap(image);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                int width = Math.Min(overlay.Width, result.Width);
                int height = Math.Min(overlay.Height, result.Height);
                graphics.DrawImage(overlay, result.Width - width, result.Height - height, width, height);
            }
            return result;
        }

        /// <summary>A copy of image scaled to width x height.</summary>
        public static Image ResizeImage(Image image, int width, int height)
        {
            var result = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return result;
        }
    }
}
