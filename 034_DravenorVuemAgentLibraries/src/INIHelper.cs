using System.Runtime.InteropServices;
using System.Text;

namespace Dravenor.Vuem.Agent.Libraries
{
    /// <summary>
    /// Reads and writes the entries of an INI file
    /// </summary>
    public class INIHelper
    {
        private const int MaxValueLength = 32767;

        private readonly string _path;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        public INIHelper(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Gets a value, or defaultValue when the file, section or key is missing
        /// </summary>
        public string ReadString(string section, string key, string defaultValue)
        {
            var value = new StringBuilder(MaxValueLength);
            GetPrivateProfileString(section, key, defaultValue, value, value.Capacity, _path);
            return value.ToString();
        }

        /// <summary>
        /// Sets a value, creating the file, section or key when missing
        /// </summary>
        public bool Write(string section, string key, string value)
        {
            return WritePrivateProfileString(section, key, value, _path);
        }
    }
}
