using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Microsoft.Windows.Shell_Helpers
{
    /// <summary>
    /// Pins and unpins a shortcut by running the shell's own context-menu verb on it (found
    /// through Shell.Application by the verb's localized name, read from shell32's string table).
    /// A shell that no longer offers the verb gives false.
    /// </summary>
    public static class IconsPinUnPin
    {
        private const uint PinToStartMenuVerb = 5381;
        private const uint UnpinFromStartMenuVerb = 5382;
        private const uint PinToTaskbarVerb = 5386;
        private const uint UnpinFromTaskbarVerb = 5387;
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        public static bool PinToStartMenu(string shortcutFile, ILogger logger = null)
        {
            return InvokeVerb(shortcutFile, PinToStartMenuVerb, logger);
        }

        public static bool UnpinFromStartMenu(string shortcutFile)
        {
            return InvokeVerb(shortcutFile, UnpinFromStartMenuVerb, null);
        }

        public static bool PinToTaskbar(string shortcutFile)
        {
            return InvokeVerb(shortcutFile, PinToTaskbarVerb, null);
        }

        public static bool UnpinFromTaskbar(string shortcutFile)
        {
            return InvokeVerb(shortcutFile, UnpinFromTaskbarVerb, null);
        }

        private static bool InvokeVerb(string shortcutFile, uint verbId, ILogger logger)
        {
            try
            {
                string verbName = GetShell32String(verbId).Replace("&", string.Empty);
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application", true));
                try
                {
                    dynamic folder = shell.NameSpace(Path.GetDirectoryName(shortcutFile));
                    dynamic item = folder?.ParseName(Path.GetFileName(shortcutFile));
                    if (item == null || string.IsNullOrEmpty(verbName)) return false;
                    foreach (dynamic verb in item.Verbs())
                    {
                        if (string.Equals(((string)verb.Name).Replace("&", string.Empty), verbName, StringComparison.OrdinalIgnoreCase))
                        {
                            verb.DoIt();
                            return true;
                        }
                    }
                    logger?.AddWarning(MiscUtils.GetCodePath(), $"Verb '{verbName}' not offered for {shortcutFile}");
                }
                finally
                {
                    Marshal.ReleaseComObject((object)shell);
                }
            }
            catch (Exception ex)
            {
                logger?.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return false;
        }

        private static string GetShell32String(uint id)
        {
            IntPtr shell32 = LoadLibraryEx("shell32.dll", IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (shell32 == IntPtr.Zero) return string.Empty;
            try
            {
                var buffer = new StringBuilder(256);
                return LoadString(shell32, id, buffer, buffer.Capacity) > 0 ? buffer.ToString() : string.Empty;
            }
            finally
            {
                FreeLibrary(shell32);
            }
        }
    }
}
