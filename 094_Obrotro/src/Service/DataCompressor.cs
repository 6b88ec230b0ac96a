using System.IO;
using System.IO.Compression;
using System.Text;

namespace Obrotro.Service
{
    /// <summary>
    /// Compresses discovery data (manifest XML as UTF-8, icon bytes) with GZip before it is sent.
    /// </summary>
    public static class DataCompressor
    {
        public static byte[] Zip(string text)
        {
            return Zip(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] Zip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
