using System;
using System.Windows.Forms;
using Dravenor.Utilities.Microsoft.Windows.Hooks;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    /// <summary>
    /// The tray agent's application context as its controllers see it: the UI thread, the tray
    /// icon and menu, hooks, the kiosk hotkey and the lock and unlock requests the hotkey raises.
    /// </summary>
    public interface IAgentApplicationContext
    {
        event Action ProcessLauncherUnlocked;

        event Action ProcessLauncherLocked;

        /// <summary>
        /// Runs the callback on the UI thread and waits for it.
        /// </summary>
        void Invoke(Delegate callback);

        void RegisterHotKey(HotKeyModifierKeys modifierKeys, Keys keys);

        void ReleaseHotKey();

        void BuildAgentContextMenu(bool isError);

        void DisableContextMenu();

        void CheckBuildVersion();

        void MinimizeUsedMemory();

        void EnableKeyboardHook(bool lockAltTab);

        void ReleaseKeyboardHook();

        void EnableMouseHook();

        void ReleaseMouseHook();

        void ExitApplicationWithoutConfirmation();

        void NotifyNetworkStatusChanged();

        void SetIconProcessingText();

        void SetIconStandardText();

        void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon);

        void ShowDefaultErrorOccuredMessage();

        void ShowNotificationIcon();

        void ShowNotificationIconIfNeeded();

        void ShowProcessAlreadyExecutingMessage();

        void UpgradeStart();

        void UpgradeRestart();

        void UpgradeUpToDate(bool isSuccess);
    }
}
