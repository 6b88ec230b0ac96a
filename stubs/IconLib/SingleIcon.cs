// Stands in for IconLib (System.Drawing.IconLib): only SingleIcon(name), CreateFrom(Bitmap, IconOutputFormat)
// and Save(path) as the session agent's application executor uses them. Writes a one-image .ico file
// (PNG-compressed entry for Vista, 32-bit BMP entry for WinXP).
using System.IO;

namespace System.Drawing.IconLib
{
    public enum IconOutputFormat
    {
        Vista,
        WinXP
    }

    public class SingleIcon
    {
        private Bitmap _image;
        private IconOutputFormat _format;

        public SingleIcon(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public void CreateFrom(Bitmap bitmap, IconOutputFormat format)
        {
            // Only one image is made: the bitmap is stretched to a square, with no aspect kept,
            // whose side is its larger dimension capped at 256 (300x200 gives 256x256, 48x32 gives
            // 48x48). IconLib's CreateFrom builds several image sizes for the given formats.
            int size = Math.Min(256, Math.Max(bitmap.Width, bitmap.Height));
            _image = new Bitmap(bitmap, new Size(size, size));
            _format = format;
        }

        public void Save(string fileName)
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                if (_format == IconOutputFormat.Vista)
                {
                    _image.Save(ms, Imaging.ImageFormat.Png);
                }
                else
                {
                    // BITMAPINFOHEADER (height doubled for the AND mask) + bottom-up BGRA pixels + AND mask
                    var w = new BinaryWriter(ms);
                    int maskStride = ((_image.Width + 31) / 32) * 4;
                    w.Write(40); w.Write(_image.Width); w.Write(_image.Height * 2); w.Write((short)1); w.Write((short)32);
                    w.Write(0); w.Write(_image.Width * _image.Height * 4 + maskStride * _image.Height); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                    for (int y = _image.Height - 1; y >= 0; y--)
                        for (int x = 0; x < _image.Width; x++)
                            w.Write(_image.GetPixel(x, y).ToArgb());
                    w.Write(new byte[maskStride * _image.Height]);
                    w.Flush();
                }
                data = ms.ToArray();
            }

            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            using (var w = new BinaryWriter(fs))
            {
                w.Write((short)0); w.Write((short)1); w.Write((short)1);
                w.Write((byte)(_image.Width >= 256 ? 0 : _image.Width));
                w.Write((byte)(_image.Height >= 256 ? 0 : _image.Height));
                w.Write((byte)0); w.Write((byte)0); w.Write((short)1); w.Write((short)32);
                w.Write(data.Length); w.Write(6 + 16);
                w.Write(data);
            }
        }
    }
}
