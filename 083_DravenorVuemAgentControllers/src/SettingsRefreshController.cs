using System;
using System.Runtime.InteropServices;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Microsoft.Win32;

namespace Dravenor.Vuem.Agent.Controllers
{
    /// <summary>
    /// Tells the shell and the running programs to reload the user settings the agent has just
    /// written. A failed notification is logged and does not stop the workflow.
    /// </summary>
    public class SettingsRefreshController
    {
        private const int HWND_BROADCAST = 0xFFFF;
        private const int WM_SETTINGCHANGE = 0x001A;
        private const int SMTO_ABORTIFHUNG = 0x0002;
        private const uint SPI_SETDESKWALLPAPER = 0x0014;
        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDCHANGE = 0x02;

        private readonly ILogger _logger;
        private readonly IAgentSettings _agentSettings;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int msg, IntPtr wParam, string lParam, int flags, int timeout, out IntPtr result);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(uint action, uint param, string vparam, uint winIni);

        public SettingsRefreshController(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;
        }

        /// <summary>Makes the shell redraw the desktop, its icons and the start menu.</summary>
        public void RefreshDesktopSettings()
        {
            Refresh(User32Helper.Notify_ShellChange);
        }

        /// <summary>Applies the wallpaper saved in the user's desktop settings.</summary>
        public void RefreshAppearance()
        {
            Refresh(() =>
            {
                string wallpaper;
                using (var desktopKey = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
                    wallpaper = desktopKey?.GetValue("Wallpaper") as string ?? string.Empty;

                SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaper, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
            });
        }

        /// <summary>Makes running programs reread the user's environment variables.</summary>
        public void RefreshEnvironmentSettings()
        {
            Refresh(() => Broadcast("Environment"));
        }

        /// <summary>Makes running programs reread the user's policy settings.</summary>
        public void RefreshSystemSettings()
        {
            Refresh(() => Broadcast("Policy"));
        }

        private static void Broadcast(string area)
        {
            SendMessageTimeout(new IntPtr(HWND_BROADCAST), WM_SETTINGCHANGE, IntPtr.Zero, area, SMTO_ABORTIFHUNG, 5000, out _);
        }

        private void Refresh(Action refresh)
        {
            try
            {
                refresh();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }
    }
}
