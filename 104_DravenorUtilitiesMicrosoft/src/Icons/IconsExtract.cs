using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Dravenor.Utilities.Microsoft.Windows.Icons_Helpers
{
    /// <summary>Reads icons out of a file's icon resources (exe, dll, ico).</summary>
    public class IconsExtract
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>The large icon at index of file; throws when the file has none there.</summary>
        public Icon GetLargeIcon(string file, int index)
        {
            var large = new IntPtr[1];
            if (ExtractIconEx(file, index, large, null, 1) == 0 || large[0] == IntPtr.Zero)
                throw new Win32Exception($"No icon {index} in {file}");
            try
            {
                return (Icon)Icon.FromHandle(large[0]).Clone();
            }
            finally
            {
                DestroyIcon(large[0]);
            }
        }
    }
}
