using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Dravenor.Utilities.Microsoft.Windows.Icons_Helpers
{
    /// <summary>Images held as base64 text (the IconStream of an application).</summary>
    public class Base64Conversion
    {
        public Image ImageFromBase64String(string base64String)
        {
            // The stream stays open: GDI+ reads from it for the image's lifetime.
            return Image.FromStream(new MemoryStream(Convert.FromBase64String(base64String)));
        }

        public string ImageToBase64String(Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
