/*
 * Runs a hidden, per-session tray icon whose context menu shows graphics status, toggles a
 * lossless "pixel perfect" mode, and drives screen sharing. The constructor builds the registry
 * paths and sets the icon. Load hooks the exit of Program.ctxgfxProcess, opens the disconnect
 * event, starts registry listeners, opens a per-user key under HKEY_USERS and then calls
 * InitializeScreenShare. Screen sharing runs through a fixed-layout ScreenShareData block in
 * shared memory: the form writes a request code and signals a named event, and a watcher thread
 * wakes on the consumer's event, reads the block and shows dialogs and menu state. A Disconnect
 * thread waits for session disconnect or helper exit, then stops the listeners and the watcher and
 * closes the form on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Management;
using Microsoft.Win32;
using Obrotro.GroupPolicy;
using Obrotro.GroupPolicy.GpfxObjects;
using GfxStatusIndicator.ImageQuality;
using GfxStatusIndicator.CdfModules;
using System.Runtime.InteropServices;
using System.Threading;
using GfxStatusIndicator.Policies;
using System.Diagnostics;

namespace GfxStatusIndicator
{
    public class GfxStatusIndicatorForm : Form
    {
        #region Member variables
        /// <summary>
        /// Owns the notify icon and context menu created in InitializeComponent; Dispose releases
        /// it.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Set by CurrentUserPath to HKEY_USERS\&lt;sid&gt;\SOFTWARE\...\Graphics and used for the
        /// PixelPerfect, BTLLossyThreshold and ScreenSharing values; it is meaningful only while
        /// bValidUserRegKey is true.
        /// </summary>
        public static RegistryKey currentUserRegKey = null;
        /// <summary>
        /// Starts as a local, unsignalled event and is replaced by the named consumer event in
        /// InitializeScreenShare; if that open fails, the watcher thread can only wake for its stop
        /// event.
        /// </summary>
        private static EventWaitHandle notifyFromConsumer = new AutoResetEvent(false);
        /// <summary>
        /// Name of the consumer's session-scoped event, for example "Local\CTX_NOTIFY_GFX_3" for
        /// session 3.
        /// </summary>
        public string notifyGfxIndicator;
        /// <summary>
        /// Viewer name mapped to its device-access flag, rebuilt from the shared block on several
        /// paths; when a name appears in several slots, the first slot's flag is kept.
        /// </summary>
        private Dictionary<string, bool> ssUsersList = new Dictionary<string, bool>();

        /// <summary>
        /// Request and notification codes carried in ScreenShareData.screenConfig; the numbers
        /// travel through the shared block, so they are part of its layout.
        /// </summary>
        public enum ScreenShareConfig
        {
            None = 0,
            StartSharing = 1,
            StopSharing = 2,
            DeviceAccess = 3,
            AddUser = 4,
            Status = 5,
        };

        /// <summary>
        /// Packed with no padding: 260 characters, then two one-byte flags; with the default ANSI
        /// character set each entry takes 262 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ViewerInfo
        {
            /// <summary>
            /// ByValTStr holds at most 259 characters plus the terminator; longer names are
            /// truncated by the marshaller.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string UserName;
            /// <summary>
            /// I1 marshals the bool as a single byte instead of the default four-byte Win32 BOOL,
            /// which keeps the packed size exact.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool DeviceAccess;
            [MarshalAs(UnmanagedType.I1)]
            public bool GrantAccess;
        };

        /// <summary>
        /// Packed image of the shared block: 4-byte enum, 4-byte count, two 260-character strings,
        /// two one-byte flags and 64 viewer entries, so 4 + 4 + 520 + 2 + 64 × 262 = 17298 bytes
        /// with ANSI strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ScreenShareData
        {
            /// <summary>
            /// Written by this form as StartSharing, StopSharing or DeviceAccess before signalling,
            /// and read back on each consumer notification to choose the reaction.
            /// </summary>
            public ScreenShareConfig screenConfig;
            /// <summary>
            /// Compared against DefaultUsersCount when an AddUser notification arrives.
            /// </summary>
            public uint ScreenSharingUsersCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ConnectionCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string User;
            [MarshalAs(UnmanagedType.I1)]
            public bool Connect;
            [MarshalAs(UnmanagedType.I1)]
            public bool ScreenShareStatus;
            /// <summary>
            /// Exactly 64 slots; readers in this form skip slots whose UserName is empty.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public ViewerInfo[] viewerInfo;
        }
        /// <summary>
        /// The form's single working copy of the block, overwritten by each ReadFromSharedMemory
        /// and written back after edits, from both the UI thread and the watcher thread.
        /// </summary>
        private ScreenShareData ssData;
        private static Thread screenShareMemThread;
        private static Thread drawRedBorderThread;
        /// <summary>
        /// Holds one border form per screen, added by StartDrawRedBorder and stopped and closed by
        /// cleanUpScreenShare.
        /// </summary>
        private List<DrawRedBorder> monitorBorderList = new List<DrawRedBorder>();
        /// <summary>
        /// Viewer limit read by IsScreenSharingEnabled; it stays 0 until a value is found.
        /// </summary>
        private int DefaultUsersCount;

        /// <summary>
        /// Set by Disconnect; index 0 in the watcher's wait, so it ends the loop.
        /// </summary>
        private EventWaitHandle stopScreenShareMemThreadEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set once when the watcher thread begins; Disconnect waits on it before Join so the join
        /// cannot race ahead of the thread's start.
        /// </summary>
        private EventWaitHandle startScreenShareMemThreadEvent = new AutoResetEvent(false);
        /// <summary>
        /// Replaced in Load by the named global disconnect event; if opening fails it remains a
        /// local event that nothing sets, and only the helper's exit can release Disconnect.
        /// </summary>
        private static EventWaitHandle disconnectSessionEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by CtxgfxExited so the Disconnect thread wakes when the helper process ends.
        /// </summary>
        private static EventWaitHandle ctxgfxExitWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Kept in a field so CtxgfxExited can remove the same delegate it added in Load.
        /// </summary>
        private EventHandler ctxgfxExitedEventHandler = null;
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; HotKeyPath prefixes the hive name.
        /// </summary>
        private const string hotkeyRegPath = "Software\\Obrotro\\HDX3D\\LLIndicator\\";
        public const string hklmHotkey = "HKLM_Hotkey";
        private const string llIndicatorRegName = "LLIndicator";
        private string losslessIndicatorRegPath = null;
        private string llIndicatorKeyName = null;

        private string graphicsRegPath = null;
        /// <summary>
        /// Becomes true only after CreateSubKey succeeds in CurrentUserPath; it gates the
        /// pixel-perfect menu, the slider window and the threshold deletion in Disconnect.
        /// </summary>
        private bool bValidUserRegKey = false;
        private GraphicsPolicies graphicsPolicies = new GraphicsPolicies();
        private ParseHotKeys pHotKey = new ParseHotKeys();
        private GetGraphicsPolicies getGraphicsPoliciesObj = null;
        private ImageQualityWindow imageQualityWinObj = null;
        /// <summary>
        /// Serialises creating the listeners in Load against stopping them on the Disconnect
        /// thread, which is started while Load still holds this lock.
        /// </summary>
        private static object lockRegistryListener = new object();
        private RegistryListener llIndicatorRegListener = null;
        private RegistryListener hotKeyRegListener = null;
        private RegistryListener ctxPolicyRegListener = null;
        /// <summary>
        /// Created in InitializeScreenShare; shared with the device-access and connect dialogs by
        /// reference.
        /// </summary>
        public ScreenSharedMemory ssSharedMemory;

        public const string pixelPerfectRegValueName = "PixelPerfect";
        public const string qualityPresetRegName = "QualityPreset";
        public const string btlLossyThresholdRegName = "BTLLossyThreshold";
        public const string reconfigureEventName = "CTXGFXReconfigureEncoder";
        public delegate void RegDelegate(object sender, EventArrivedEventArgs e);
        #endregion Member variables

        #region Controls
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem graphicsModeToolStripMenuItem;
        private ToolStripMenuItem videoCodecToolStripMenuItem;
        private ToolStripMenuItem hardwareEncodeToolStripMenuItem;
        private ToolStripMenuItem imageQualityToolStripMenuItem;
        private ToolStripMenuItem monitorsToolStripMenuItem;
        private ToolStripMenuItem pixelPerfectToggleStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem hdx3dproStripMenuItem;
        private ToolStripMenuItem virtDispConfigStripMenuItem;
        private ToolStripMenuItem screenShareStripMenuItem;
        private ToolStripMenuItem startScreenStripMenuItem;
        private ToolStripMenuItem stopScreenStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mouseandkeyboardStripMenuItem;
        private ToolStripMenuItem connectionCodeStripMenuItem;
        private ToolStripMenuItem viewOthersScreenToolStripMenuItem;
        #endregion Controls

        #region  Screen Share
        /// <summary>
        /// Returns true when the per-session user policy ScreenSharing is 1, otherwise when the
        /// machine value is 1; any other value, or a missing one, counts as off. A user value of 0
        /// does not override a machine value of 1. Refreshes DefaultUsersCount as a side effect.
        /// </summary>
        private bool IsScreenSharingEnabled()
        {
            bool IsSharingEnabled = false;
            string currentUserSharingPolicyKeyPath = string.Format(@"Software\Policies\Obrotro\{0}\User\GraphicsPolicies", Program.sessionID);
            // Registry.GetValue returns the default 10 when the key exists without the value, and
            // null when the key itself is missing.
            object usersCountData = Registry.GetValue(@"" + Registry.LocalMachine + @"\" + graphicsRegPath, "ScreenSharingUsers", 10);
            object localMachinesharingData = Registry.GetValue(@"" + Registry.LocalMachine + @"\" + graphicsRegPath, "ScreenSharing", 0);
            object currentUserSharingData = Registry.GetValue(@"" + Registry.LocalMachine + @"\" + currentUserSharingPolicyKeyPath, "ScreenSharing", 0);
            
            // Convert.ToInt32 accepts the boxed DWORD; a string value would have to parse as a
            // number.
            if (currentUserSharingData != null && (Convert.ToInt32(currentUserSharingData) == 1))
            {
                IsSharingEnabled = true;
            }
            else if ((localMachinesharingData != null) && (Convert.ToInt32(localMachinesharingData) == 1))
            {
                IsSharingEnabled = true;
            }
             
            // With the key missing, DefaultUsersCount keeps its previous value, 0 before any value
            // has been read.
            if (usersCountData != null)
            {
                // Both branches produce the stored value, so a registry value of 5 gives 5 and an
                // absent value gives the default 10.
                DefaultUsersCount = Convert.ToInt32(usersCountData) != 10 ? Convert.ToInt32(usersCountData) : 10;
            }

            return IsSharingEnabled;
        }

        /// <summary>
        /// Returns true only when shared memory initialises and the consumer's named event opens.
        /// The watcher thread is started and the menu reset whatever the outcome. Ends by reading
        /// the block so that a share already marked active shows Stop and the connection code
        /// enabled and draws the borders.
        /// </summary>
        public bool InitializeScreenShare()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("InitializeScreenShare: Entry");
            bool IsScreenShareStaus = false;
            // A new wrapper each call; InitializeSharedMemory decides whether the rest of the
            // status can succeed.
            ssSharedMemory = new ScreenSharedMemory();
            if (ssSharedMemory.InitializeSharedMemory())
            {
                ssData = new ScreenShareData();
                notifyGfxIndicator = string.Format(@"Local\CTX_NOTIFY_GFX_{0}", Program.sessionID);
                try
                {
                    // OpenExisting throws when the consumer has not created the event; the catch
                    // leaves the status false and the placeholder event in place.
                    notifyFromConsumer = EventWaitHandle.OpenExisting(notifyGfxIndicator);
                    IsScreenShareStaus = true;
                }
                catch (Exception e)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("InitializeScreenShare:: Exception occurred open event", e.ToString());
                }
            }

            // Started even when initialisation failed; it then only waits until Disconnect sets
            // the stop event.
            screenShareMemThread = new Thread(new ParameterizedThreadStart(ScreenShareMemThread));
            screenShareMemThread.IsBackground = true;
            screenShareMemThread.Start(notifyGfxIndicator);

            // Default idle state: viewing others is allowed, sharing controls are off.
            viewOthersScreenToolStripMenuItem.Enabled = true;
            // Start is offered only when policy enables sharing.
            startScreenStripMenuItem.Enabled = IsScreenSharingEnabled();
            stopScreenStripMenuItem.Enabled = false;
            connectionCodeStripMenuItem.Enabled = false;
            mouseandkeyboardStripMenuItem.Enabled = false;

            // Loads the current block so the menu reflects a share that is already running.
            ssSharedMemory.ReadFromSharedMemory(ref ssData);
            if (ssData.ScreenShareStatus)
            {
                stopScreenStripMenuItem.Enabled = true;
                startScreenStripMenuItem.Enabled = false;
                viewOthersScreenToolStripMenuItem.Enabled = false;
                connectionCodeStripMenuItem.Enabled = true;
                ConnectionCode = ssData.ConnectionCode;
                // Rebuilds the viewer list from non-empty slots, keeping the first flag for
                // repeated names.
                ssUsersList.Clear();
                foreach (ViewerInfo viewerInfo in ssData.viewerInfo)
                {
                    if (!string.IsNullOrEmpty(viewerInfo.UserName))
                    {
                        if (!ssUsersList.ContainsKey(viewerInfo.UserName))
                        {
                            ssUsersList.Add(viewerInfo.UserName, viewerInfo.DeviceAccess);
                        }
                    }
                }

                // Border forms are built on a separate background thread, one per screen.
                drawRedBorderThread = new Thread(new ThreadStart(StartDrawRedBorder));
                drawRedBorderThread.IsBackground = true;
                drawRedBorderThread.Start();
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("InitializeScreenShare: Exit");

            return IsScreenShareStaus;
        }

        /// <summary>
        /// Name of the event announced after each write to the shared block; the consumer reads the
        /// request code once signalled.
        /// </summary>
        public static string monitorSharedMemory = "CTXGFXScreenShareMemory";
        /// <summary>
        /// Only posts the StartSharing request; the menu changes later, when the watcher receives
        /// StartSharing back from the consumer.
        /// </summary>
        private void startScreenStripMenuItemClick(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm: startScreenStripMenuItemClick: Entry");

            ssData.screenConfig = ScreenShareConfig.StartSharing;
            ssSharedMemory.WriteToSharedMemory(ref ssData);
            // The SignalEvent instance is constructed for its effect and not kept.
            Helper.SignalEvent se = new Helper.SignalEvent(monitorSharedMemory);

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("startScreenStripMenuItemClick: Exit");
        }

        /// <summary>
        /// Reads ScreenSharing\ScreenShareActive under the user key and, when it is 1, resets it to
        /// 0, so the flag answers true once. A missing subkey or null user key throws inside the
        /// try and yields false.
        /// </summary>
        private bool IsScreenShareActive()
        {
            object value = null;
            try
            {
                RegistryKey screenShareKey = currentUserRegKey.OpenSubKey("ScreenSharing", true);
                value = screenShareKey.GetValue("ScreenShareActive");
                if ((value != null) && (Convert.ToInt32(value) == 1))
                {
                    screenShareKey.SetValue("ScreenShareActive", 0);
                }
            }
            catch (Exception e)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("InitializeScreenShare:: Registry not found", e.ToString());
            }

            // Convert.ToInt32(null) returns 0, so a failed read counts as inactive.
            return Convert.ToInt32(value) == 1 ? true : false;
        }

        /// <summary>
        /// Body of the watcher thread: loops waiting on the stop event and the consumer event,
        /// handles each consumer signal through ScreenShareMemThreadProc, and exits on stop.
        /// </summary>
        private void ScreenShareMemThread(object data)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ScreenShareMemThread:: Entry");

            // Lets Disconnect know the thread is running before it joins.
            startScreenShareMemThreadEvent.Set();
            while (true)
            {
                WaitHandle[] waitHandles = new WaitHandle[2];
                waitHandles[0] = stopScreenShareMemThreadEvent;
                waitHandles[1] = notifyFromConsumer;
                // WaitAny reports the lowest signalled index, so a pending stop wins over a
                // pending notification.
                var waitIndex = WaitHandle.WaitAny(waitHandles);

                if (waitIndex == 0)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceMsg("ScreenShareMemThread:: Thread shutdown requested");
                    break;
                }
                else if (waitIndex == 1)
                {
                    ScreenShareMemThreadProc();
                }
                else
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("Unknown wait event triggered with WaitIndex: {0}", waitIndex);
                }
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("ScreenShareMemThread:: Exit");
        }

        /// <summary>
        /// Runs on the watcher thread: reads the block and reacts to the code the consumer left in
        /// screenConfig. Modal dialogs here block the loop, so no further notification is handled
        /// until they close.
        /// </summary>
        private void ScreenShareMemThreadProc()
        {
            ssSharedMemory.ReadFromSharedMemory(ref ssData);
            switch (ssData.screenConfig)
            {
                case ScreenShareConfig.StartSharing:
                    {
                        // When the one-shot active flag was set, the request is re-announced
                        // without UI; the flag has already been reset by IsScreenShareActive.
                        if (IsScreenShareActive())
                        {
                            Helper.SignalEvent se = new Helper.SignalEvent(monitorSharedMemory);
                        }
                        else
                        {
                            // Stored so the connection-code menu item can show it again later.
                            ConnectionCode = ssData.ConnectionCode;
                            ConnectionCodeDialogWindow connectionCodeWindow = new ConnectionCodeDialogWindow();
                            connectionCodeWindow.SetConnectionCode(ssData.ConnectionCode);
                            // Modal; the menu switches to the sharing state only after the user
                            // closes the dialog.
                            connectionCodeWindow.ShowDialog();
                            stopScreenStripMenuItem.Enabled = true;
                            startScreenStripMenuItem.Enabled = false;
                            viewOthersScreenToolStripMenuItem.Enabled = false;
                            connectionCodeStripMenuItem.Enabled = true;

                            drawRedBorderThread = new Thread(new ThreadStart(StartDrawRedBorder));
                            drawRedBorderThread.IsBackground = true;
                            drawRedBorderThread.Start();
                        }
                    }
                    break;
                // No reaction here; stopping is driven from cleanUpScreenShare.
                case ScreenShareConfig.StopSharing:
                    break;
                case ScreenShareConfig.DeviceAccess:
                    // The dialog receives the block, viewer list and memory wrapper by reference
                    // so it can change them and write the answer back.
                    ScreenShareDeviceAccessDialog ssDeviceAccessDialog = new ScreenShareDeviceAccessDialog(ref ssData, ref ssUsersList, ref ssSharedMemory);
                    ssDeviceAccessDialog.SetUserName(ssData.User);
                    ssDeviceAccessDialog.BringToFront();
                    ssDeviceAccessDialog.ShowDialog();
                    break;
                case ScreenShareConfig.AddUser:
                    // The limit applies only while sharing is not yet active: with a limit of 10,
                    // a count of 10 and status false shows the over-limit message, while an active
                    // share always opens the connect dialog.
                    if (!ssData.ScreenShareStatus && ssData.ScreenSharingUsersCount >= DefaultUsersCount)
                    {
                        MessageBox.Show(Properties.Resources.ScreenShare_OverLimitUsersMessage, Properties.Resources.ScreenShare_Caption, MessageBoxButtons.OK);
                    }
                    else
                    {
                        ScreenShareConnectDialog ssDevDialog = new ScreenShareConnectDialog(ref ssData, ref ssSharedMemory);
                        ssDevDialog.SetUserName(ssData.User);
                        ssDevDialog.BringToFront();
                        ssDevDialog.ShowDialog();
                    }
                    break;
                case ScreenShareConfig.Status:
                    // A Status notification is surfaced only on failure; success shows nothing.
                    if (!ssData.ScreenShareStatus)
                    {
                        MessageBox.Show(Properties.Resources.ScreenShare_FailureMessage, Properties.Resources.ScreenShare_Caption, MessageBoxButtons.OK);
                    }
                    break;
            }
        }

        private void stoptScreenStripMenuItemClick(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm: stoptScreenStripMenuItemClick: Entry");

            cleanUpScreenShare();

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("stoptScreenStripMenuItemClick: Exit");
        }

        /// <summary>
        /// Does everything only when policy still enables sharing; otherwise no StopSharing request
        /// is sent. Order: reset menus and code, post StopSharing and signal, stop and close each
        /// border form, then wait for the border thread. Also called from CtxgfxExited.
        /// </summary>
        private void cleanUpScreenShare()
        {
            if (IsScreenSharingEnabled())
            {
                startScreenStripMenuItem.Enabled = true;
                stopScreenStripMenuItem.Enabled = false;
                viewOthersScreenToolStripMenuItem.Enabled = true;
                connectionCodeStripMenuItem.Enabled = false;
                mouseandkeyboardStripMenuItem.Enabled = false;

                // An empty code is what the connection-code item shows after a stop.
                ConnectionCode = "";
                ssUsersList.Clear();

                ssData.screenConfig = ScreenShareConfig.StopSharing;
                ssSharedMemory.WriteToSharedMemory(ref ssData);
                Helper.SignalEvent cleanUpSE = new Helper.SignalEvent(monitorSharedMemory);

                foreach(DrawRedBorder drawRedBorderForm in monitorBorderList)
                {
                    drawRedBorderForm.StopDrawBorder();
                    drawRedBorderForm.CloseBorders();
                }
                // Join on a thread that was never started throws ThreadStateException, hence the
                // state check; the border thread only builds forms, so the join returns once that
                // is done.
                if(drawRedBorderThread != null && drawRedBorderThread.ThreadState != System.Threading.ThreadState.Unstarted)
                {
                    drawRedBorderThread.Join();
                }
            }
        }

        /// <summary>
        /// Non-modal dialog showing the stored ConnectionCode, which is null before any share and
        /// empty after a stop.
        /// </summary>
        private void connectionCodeStripMenuItemClick(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm: connectionCodeStripMenuItemClick: Entry");
            ConnectionCodeDialogWindow connectionCodeWindow = new ConnectionCodeDialogWindow();
            connectionCodeWindow.SetConnectionCode(ConnectionCode);
            connectionCodeWindow.Show();

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm: connectionCodeStripMenuItemClick: Exit");
        }

        /// <summary>
        /// Called on each menu opening. Rebuilds the viewer list and, while sharing is active,
        /// replaces the give-control submenu with one item per distinct viewer. When some viewer
        /// has device access, only that viewer's item is enabled and checked; with none, all items
        /// are enabled and unchecked. When sharing is inactive, the submenu is left unchanged.
        /// </summary>
        private void GetCurrentScreenShareViewers()
        {
            ssSharedMemory.ReadFromSharedMemory(ref ssData);
            ssUsersList.Clear();
            string viewerName = null;
            bool isDeviceAccessEnabled = false;
            foreach (ViewerInfo viewerInfo in ssData.viewerInfo)
            {
                if (!string.IsNullOrEmpty(viewerInfo.UserName))
                {
                    if (!ssUsersList.ContainsKey(viewerInfo.UserName))
                    {
                        ssUsersList.Add(viewerInfo.UserName, viewerInfo.DeviceAccess);

                        // With several viewers holding access, the last such slot wins: slots
                        // A(true), B(true) make B the only enabled item.
                        if (viewerInfo.DeviceAccess == true)
                        {
                            isDeviceAccessEnabled = true;
                            viewerName = viewerInfo.UserName;
                        }
                    }
                }
            }

            if (ssData.ScreenShareStatus)
            {
                // Sized to the distinct names, so each item gets one slot.
                ToolStripMenuItem[] menuItems = new ToolStripMenuItem[ssUsersList.Count];
                int i = 0;
                foreach (KeyValuePair<string, bool> viewer in ssUsersList)
                {
                    menuItems[i] = new ToolStripMenuItem();
                    menuItems[i].ImageScaling = ToolStripItemImageScaling.None;
                    menuItems[i].AutoSize = true;
                    menuItems[i].Text = viewer.Key.ToString();
                    menuItems[i].Checked = false;
                    menuItems[i].Enabled = true;
                    if (isDeviceAccessEnabled)
                    {
                        bool enableState = viewer.Key.ToString() == viewerName;
                        menuItems[i].Enabled = enableState;
                        menuItems[i].Checked = enableState;
                    }
                    // Every item shares one handler, which identifies the viewer by the item's
                    // text.
                    menuItems[i].Click += new EventHandler(ViewersItemClickHandler);
                    i++;
                }
                // Old items are dropped so the submenu matches the block on every opening.
                mouseandkeyboardStripMenuItem.DropDownItems.Clear();
                mouseandkeyboardStripMenuItem.DropDownItems.AddRange(menuItems);
                // With no viewers the submenu parent is disabled.
                mouseandkeyboardStripMenuItem.Enabled = ssUsersList.Count > 0;
            }
        }

        /// <summary>
        /// Toggles device access for the clicked viewer. Rereads the block first so the edit
        /// applies to current data, flips the item's check, updates the first slot with that name,
        /// then posts a DeviceAccess request naming the user. Nothing is sent when the viewer has
        /// left the block.
        /// </summary>
        private void ViewersItemClickHandler(object data, EventArgs e)
        {
            ToolStripMenuItem currentViewer = (ToolStripMenuItem)data;
            bool currentEnableState = false;


            ssSharedMemory.ReadFromSharedMemory(ref ssData);
            ssUsersList.Clear();
            foreach (ViewerInfo viewerInfo in ssData.viewerInfo)
            {
                if (!string.IsNullOrEmpty(viewerInfo.UserName))
                {
                    if (!ssUsersList.ContainsKey(viewerInfo.UserName))
                    {
                        ssUsersList.Add(viewerInfo.UserName, viewerInfo.DeviceAccess);
                    }
                }
            }

            if (ssUsersList.ContainsKey(currentViewer.Text))
            {
                // Inverts the current check: a checked viewer loses access, an unchecked one gains
                // it.
                currentEnableState = currentViewer.Checked ? false : true;
                currentViewer.Checked = currentEnableState;
                ssUsersList[currentViewer.Text] = currentEnableState;
                for (int i = 0; i < ssData.viewerInfo.Length; i++)
                {
                    if (ssData.viewerInfo[i].UserName.Equals(currentViewer.Text))
                    {
                        ssData.viewerInfo[i].DeviceAccess = currentEnableState;
                        // GrantAccess is set to true for both granting and revoking; DeviceAccess
                        // carries the new state.
                        ssData.viewerInfo[i].GrantAccess = true;
                        break;
                    }
                }
                // The request code and user name tell the consumer which viewer changed.
                ssData.screenConfig = ScreenShareConfig.DeviceAccess;
                ssData.User = currentViewer.Text;
                ssSharedMemory.WriteToSharedMemory(ref ssData);
                Helper.SignalEvent se = new Helper.SignalEvent(monitorSharedMemory);
            }
        }

        /// <summary>
        /// Creates one border form per screen from its bounds, records it in monitorBorderList and
        /// keeps it hidden; cleanUpScreenShare later stops and closes them.
        /// </summary>
        private void StartDrawRedBorder()
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                DrawRedBorder drawRedBorderForm = new DrawRedBorder(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
                monitorBorderList.Add(drawRedBorderForm);
                drawRedBorderForm.Hide();
                drawRedBorderForm.Visible = false;
            }
        }
        #endregion Screen Share

        #region Properties
        /// <summary>
        /// OpenContext reads these status strings right after WMIQuery.ReadWmi runs.
        /// </summary>
        public static string GraphicsMode
        {
            get;
            set;
        }

        public static string VideoCodecType
        {
            get;
            set;
        }

        public static string VisualQuality
        {
            get;
            set;
        }

        public static string MonitorDisplayVendor
        {
            get;
            set;
        }

        public static string HardwareEncodeInUse
        {
            get;
            set;
        }

        public static string VideoCodecColorSpace
        {
            get;
            set;
        }

        public static string Hdx3dproEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Full-path form of the hotkey key, for example
        /// "HKEY_LOCAL_MACHINE\Software\...\LLIndicator\".
        /// </summary>
        public static string HotKeyPath
        {
            get
            {
                return @"" + Registry.LocalMachine + @"\" + hotkeyRegPath;
            }
        }

        /// <summary>
        /// Static; set on StartSharing and in InitializeScreenShare, cleared to empty by
        /// cleanUpScreenShare.
        /// </summary>
        public static string ConnectionCode
        {
            get;
            set;
        }
        #endregion Properties

        /// <summary>
        /// Constructor
        /// </summary>
        public GfxStatusIndicatorForm()
        {
            // Order matters: the paths must exist before SetNotifyIcon reads llIndicatorKeyName,
            // and InitializeComponent must run first because it creates notifyIcon1.
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm:GfxStatusIndicatorForm : Entry");

            //Get Graphics registry key based on LocalMachine/HKCU before initializing the components
            graphicsRegPath = @"Software\Obrotro\Graphics\";
            // Per-session value path, for example session 3 gives
            // "Software\Obrotro\Graphics\3\LLIndicator".
            losslessIndicatorRegPath = graphicsRegPath + Program.sessionID.ToString() + "\\LLIndicator";
            // RegistryKey.ToString() returns the hive name, so this becomes
            // "HKEY_LOCAL_MACHINE\Software\Obrotro\Graphics\3\LLIndicator", the full-path form
            // that Registry.GetValue and SetValue need.
            llIndicatorKeyName = @"" + Registry.LocalMachine + @"\" + losslessIndicatorRegPath;
            // Created once so the same instance can be added in Load and removed in CtxgfxExited.
            ctxgfxExitedEventHandler = new EventHandler(CtxgfxExited);

            InitializeComponent();
            // The form itself stays hidden; the tray icon is its only visible part.
            Visible = false;
            ShowInTaskbar = false;
            SetNotifyIcon();
            notifyIcon1.Text = "Obrotro Graphics Status Tool";

            // Wraps the shared GraphicsPolicies instance used for VisualQuality lookups.
            getGraphicsPoliciesObj = new GetGraphicsPolicies(graphicsPolicies);

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm:GfxStatusIndicatorForm : Exit");
        }

        /// <summary>
        /// Show Help Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpToolStripMenuItemClick(object sender, EventArgs e)
        {
            MessageBox.Show(Properties.Resources.Help_Message, Properties.Resources.Tool_Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Events when opening a context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenContext(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every menu opening, so the status lines reflect a fresh WMI read each time.
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm:OpenContext : Entry");

            WMIQuery wmiQueryObj = new WMIQuery();

            //Get CurrentMode, VideoCodec and other info from WMI object
            wmiQueryObj.ReadWmi();

            graphicsModeToolStripMenuItem.Text = GraphicsMode;
            graphicsModeToolStripMenuItem.Enabled = false;
            videoCodecToolStripMenuItem.Text = Properties.Resources.Video_Codec + ": " + VideoCodecType;
            videoCodecToolStripMenuItem.Enabled = false;
            hardwareEncodeToolStripMenuItem.Text = Properties.Resources.Hardware_Encoding + ": " + HardwareEncodeInUse;
            hardwareEncodeToolStripMenuItem.Enabled = false;
            hdx3dproStripMenuItem.Text = Properties.Resources.HDX3DPro_Enabled + ": " + Hdx3dproEnabled;
            hdx3dproStripMenuItem.Enabled = false;
            imageQualityToolStripMenuItem.Text = Properties.Resources.Image_Quality + ": " + VisualQuality;
            imageQualityToolStripMenuItem.Enabled = false;
            monitorsToolStripMenuItem.Text = Properties.Resources.Vendor_Monitors + ": " + MonitorDisplayVendor;
            monitorsToolStripMenuItem.Enabled = false;
            pixelPerfectToggleStripMenuItem.Text = Properties.Resources.Switch_ToPixelPerfect;
            // The key check comes first so the user key is not read when invalid;
            // IsPixelPerfectEnabledFromSlider also sets the check state itself.
            pixelPerfectToggleStripMenuItem.Checked = (bValidUserRegKey && IsPixelPerfectEnabledFromSlider()) ? true : false;
            virtDispConfigStripMenuItem.Text = Properties.Resources.Configure_Virtual_Displays;
            helpToolStripMenuItem.Text = Properties.Resources.Help_Item;

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm:OpenContext : Exit");

            screenShareStripMenuItem.Text = Properties.Resources.Screen_Share;
            startScreenStripMenuItem.Text = Properties.Resources.Start_screen_share;
            stopScreenStripMenuItem.Text = Properties.Resources.Stop_Screen_Share;
            mouseandkeyboardStripMenuItem.Text = Properties.Resources.ScreenShare_GiveControl;
            viewOthersScreenToolStripMenuItem.Text = Properties.Resources.View_Someone_else_screen;
            connectionCodeStripMenuItem.Text = Properties.Resources.ScreenShare_connnectionCode;
            // Refreshes the give-control submenu from the shared block on each opening.
            GetCurrentScreenShareViewers();
        }

        /// <summary>
        /// Initialization of notifyIcon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GfxStatusIndicatorFormLoad(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm:GfxStatusIndicatorFormLoad : Entry");

            // InitializeComponent sets the form to Minimized, so it is hidden on load.
            if (FormWindowState.Minimized == base.WindowState)
            {
                this.Hide();
            }

            // Register tool exit event
            Program.ctxgfxProcess.EnableRaisingEvents = true;
            // Exited is raised only when EnableRaisingEvents is true, so the flag is set before
            // subscribing.
            Program.ctxgfxProcess.Exited += ctxgfxExitedEventHandler;

            //Disconnect event
            string clientEvent = string.Format(@"Global\CTX_PICA_STOP_LLINDICATOR_{0}", Program.sessionID);

            try
            {
                GfxStatusIndicatorTracer.Cdf.TraceMsg("GfxStatusIndicatorForm:: GfxStatusIndicatorFormLoad : String content from CTX_PICA_STOP is {0}", clientEvent);
                // If the event does not exist, the local placeholder stays and only the helper's
                // exit ends Disconnect.
                disconnectSessionEvent = EventWaitHandle.OpenExisting(clientEvent);
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::GfxStatusIndicatorFormLoad : Exception occurred open event", ex.ToString());
            }

            lock (lockRegistryListener)
            {
                //Start monitoring LLIndicator registry changes for Optimax
                llIndicatorRegListener = new RegistryListener();
                // Watches the LLIndicator value under HKEY_LOCAL_MACHINE; each change refreshes
                // the tray icon through LlIndicatorRegEvent.
                llIndicatorRegListener.StartRegistryListener(losslessIndicatorRegPath,
                                                             llIndicatorRegName,
                                                             new RegistryListener.RegDelegate(LlIndicatorRegEvent),
                                                             "HKEY_LOCAL_MACHINE");

                // The Disconnect thread is a foreground thread, so the process stays alive until
                // it returns; starting it inside the lock means it cannot stop listeners before
                // Load has created them.
                new Thread(new ParameterizedThreadStart(Disconnect)).Start(clientEvent);

                // Sets currentUserRegKey and bValidUserRegKey; everything below depends on a valid
                // key.
                CurrentUserPath();
                if (!bValidUserRegKey)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::GfxStatusIndicatorFormLoad Invalid registry key. Disabling pixel perfect and virtual display operations.");
                    pixelPerfectToggleStripMenuItem.Enabled = false;
                    virtDispConfigStripMenuItem.Enabled = false;
                    // This early return also skips InitializeScreenShare. The watcher thread is
                    // then never started, and Disconnect does not wait for it.
                    return;
                }

                // The slider window exists only with a valid user key; the tray click handler
                // checks it for null.
                imageQualityWinObj = new ImageQualityWindow();

                //Enable pixel perfect UI while checking policies
                IsPixelPerfectEnabledByPolicy();

                //Configure and register shortcut key to toggle Hkey_Hotkey registry
                pHotKey.ConfigureShortcutKey();
                HotKeyManager.HotKeyPressed += new EventHandler<HotKeyEventArgs>(HotKeyManagerHotKeyPressed);

                //Start monitoring hkey_hotkey changes to configure new shortcut key
                hotKeyRegListener = new RegistryListener();
                // A change of the HKLM_Hotkey value is handled by ParseHotKeys so the shortcut can
                // be re-registered.
                hotKeyRegListener.StartRegistryListener(hotkeyRegPath,
                                                        hklmHotkey,
                                                        new RegistryListener.RegDelegate(pHotKey.RegHandleEvent),
                                                        "HKEY_LOCAL_MACHINE");
                //Start monitoring graphics policy changes for PixelPerfect
                string graphicsPolicyRegPath = string.Format(@"Software\Policies\Obrotro\{0}\User\GraphicsPolicies", Program.sessionID);
                // Watches the VisualQuality policy so an AlwaysLossless change is applied while
                // running.
                ctxPolicyRegListener = new RegistryListener();
                ctxPolicyRegListener.StartRegistryListener(graphicsPolicyRegPath,
                                                           "VisualQuality",
                                                           new RegistryListener.RegDelegate(CtxGraphicsPolicyEvent),
                                                           "HKEY_LOCAL_MACHINE");
            }

            // Runs outside the lock; on failure the user is told and Start stays disabled.
            if (!InitializeScreenShare())
            {
                MessageBox.Show(Properties.Resources.ScreenShare_FailureMessage, Properties.Resources.ScreenShare_Caption, MessageBoxButtons.OK);
                startScreenStripMenuItem.Enabled = false;
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm:GfxStatusIndicatorFormLoad : Exit");
        }

        //To close IC/contx if CTXGFX.exe exits unexpectedly(due to some error).
        private void CtxgfxExited(object sender, EventArgs e)
        {
            // Raised when the helper process ends: stops any share, detaches this handler, then
            // sets the wait event so Disconnect proceeds.
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::CtxgfxExited : Entry");

            cleanUpScreenShare();
            // Unregister exit event
            Program.ctxgfxProcess.Exited -= ctxgfxExitedEventHandler;
            ctxgfxExitWaitEvent.Set();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::CtxgfxExited : Exit");
        }

        //To close context if session disconnects
        private void Disconnect(object data)
        {
            // Thread body: deletes the slider threshold value at once, waits for session
            // disconnect or helper exit, stops the watcher and listeners, and closes the form on
            // the UI thread.
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::Disconnect : Entry");

            //Remove slider threshold value from registry
            if (bValidUserRegKey)
            {
                try
                {
                    // DeleteValue throws when the value is absent; the catch keeps that from
                    // ending the thread.
                    currentUserRegKey.DeleteValue(btlLossyThresholdRegName);
                }
                catch (Exception e)
                {
                    GfxStatusIndicatorTracer.Cdf.TraceErr("Disconnect: Exception occurred while deleting slider registry", e.ToString());
                }
            }
            WaitHandle[] waitHandles = new WaitHandle[2];
            waitHandles[0] = disconnectSessionEvent;
            waitHandles[1] = ctxgfxExitWaitEvent;
            // Whichever event fires first ends the wait; both lead to the same shutdown.
            var waitIndex = WaitHandle.WaitAny(waitHandles);
            // Stopping the watcher first lets the Join below complete.
            stopScreenShareMemThreadEvent.Set();

            lock (lockRegistryListener)
            {
                // Null checks cover Load having returned early before creating the hotkey and
                // policy listeners.
                if (llIndicatorRegListener != null)
                    llIndicatorRegListener.StopRegistryListener();
                if (hotKeyRegListener != null)
                    hotKeyRegListener.StopRegistryListener();
                if (ctxPolicyRegListener != null)
                    ctxPolicyRegListener.StopRegistryListener();
            }
            if (screenShareMemThread != null)
            {
                // Waits for the thread's start signal so the Join below targets a running thread.
                startScreenShareMemThreadEvent.WaitOne();
                screenShareMemThread.Join();
            }
            // Closed only after the watcher has exited and no longer waits on it.
            notifyFromConsumer.Close();

            GfxStatusIndicatorTracer.Cdf.TraceMsg("Session Disconnected");
            GfxStatusIndicatorTracer.Cdf.TraceMsg("Event trigger ID {0}", waitHandles);
            // Invoke runs Close on the UI thread and blocks until it returns, since the form
            // belongs to that thread.
            this.Invoke(new Action(() => Close())); //Gracefully close all UI elements and State

            //Optimax Specific Code before exiting Graphics Optimizer Menu
            pHotKey.CloseHotKeyHandler();

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::Disconnect : Exit");
        }

        /// <summary>
        /// Always checks the item; only the policy path (true) disables it, and nothing here
        /// enables it again.
        /// </summary>
        private void EnableLosslessUI(bool mode)
        {
            pixelPerfectToggleStripMenuItem.Checked = true;
            if (mode) //Disable only in case of AlwaysLossless Policy
            {
                pixelPerfectToggleStripMenuItem.Enabled = false;
            }
        }

        private void EnableLossyUI()
        {
            pixelPerfectToggleStripMenuItem.Checked = false;
        }

        /// <summary>
        /// Returns true only for the AlwaysLossless policy, which forces the lossless icon, a
        /// checked and disabled menu item and PixelPerfect = 1 in the user key. Any other policy
        /// only unchecks the item and leaves the icon as it was.
        /// </summary>
        private bool IsPixelPerfectEnabledByPolicy()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::IsPixelPerfectEnabledByPolicy : Entry");
            EnumVisualQuality visualQuality = getGraphicsPoliciesObj.GetVisualQuality(Program.sessionID);
            bool ret = false;

            //Check policy and modify slider UI and registry accordingly
            if (visualQuality == EnumVisualQuality.VisualQuality_AlwaysLossless)
            {
                notifyIcon1.Icon = Properties.Resources.LosslessIndicator;
                EnableLosslessUI(true);
                currentUserRegKey.SetValue(pixelPerfectRegValueName, 1);
                ret = true;
            }
            else
            {
                EnableLossyUI();
                ret = false;
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::IsPixelPerfectEnabledByPolicy : Exit");
            return ret;
        }

        /// <summary>
        /// Disposed handler: undoes the PixelPerfect = 1 written for AlwaysLossless, and only while
        /// that policy is still in force.
        /// </summary>
        private void CleanUpPixelPerfectEnabledByAlwaysLosslessPolicy(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("CleanUpPixelPerfectEnabledByAlwaysLosslessPolicy : Entry");
            EnumVisualQuality visualQuality = getGraphicsPoliciesObj.GetVisualQuality(Program.sessionID);

            if (visualQuality == EnumVisualQuality.VisualQuality_AlwaysLossless)
            {
                currentUserRegKey.SetValue(pixelPerfectRegValueName, 0);
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("CleanUpPixelPerfectEnabledByAlwaysLosslessPolicy : Exit");
        }

        /// <summary>
        /// Menu click and hotkey press share TogglePixelPerfectOnContextMenu.
        /// </summary>
        private void PixelPerfectToggleFromContextMenu(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::PixelPerfectToggleFromContextMenu : Entry");
            TogglePixelPerfectOnContextMenu();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::PixelPerfectToggleFromContextMenu : Exit");
        }

        public void HotKeyManagerHotKeyPressed(object sender, HotKeyEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::HotKeyManagerHotKeyPressed : Entry");
            TogglePixelPerfectOnContextMenu();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::HotKeyManagerHotKeyPressed : Exit");
        }

        /// <summary>
        /// Flips PixelPerfect in the user key and mirrors it into the HKLM LLIndicator value, whose
        /// listener then refreshes the icon. A stored 0 becomes 1; any other value, such as 2,
        /// becomes 0. Then syncs the slider and signals the reconfigure event.
        /// </summary>
        private void TogglePixelPerfectOnContextMenu()
        {
            object value = currentUserRegKey.GetValue(pixelPerfectRegValueName, 0); //The getter definition reads it from HKCU
            if (value != null)
            {
                if (Convert.ToInt32(value) == 0)
                {
                    EnableLosslessUI(false);

                    try
                    {
                        currentUserRegKey.SetValue(pixelPerfectRegValueName, 1);
                        // Registry.SetValue creates the key if needed; it is skipped when the
                        // user-key write above throws.
                        Registry.SetValue(@"" + llIndicatorKeyName, llIndicatorRegName, 1);
                    }
                    catch (Exception ex)
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::TogglePixelPerfectOnContextMenu: Exception occurred querying Pixel perfect registry", ex.ToString());
                    }
                }
                else
                {
                    EnableLossyUI();

                    try
                    {
                        currentUserRegKey.SetValue(pixelPerfectRegValueName, 0);
                        Registry.SetValue(@"" + llIndicatorKeyName, llIndicatorRegName, 0);
                    }
                    catch (Exception ex)
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::TogglePixelPerfectOnContextMenu: Exception occurred querying Pixel perfect registry", ex.ToString());
                    }
                }
                // The slider window exists only when the user key was valid at load.
                if (imageQualityWinObj != null)
                     imageQualityWinObj.TogglePixelPerfectOnSlider();

                // Signalled after both writes so the new value is already stored when the event is
                // seen.
                Helper.SignalEvent se = new Helper.SignalEvent(reconfigureEventName);
            }
            else
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::TogglePixelPerfectOnContextMenu : Failed to get registry value.");
            }
        }

        /// <summary>
        /// Only an exact 1 counts as on here, and the direct cast expects a DWORD value; also
        /// updates the menu check.
        /// </summary>
        private bool IsPixelPerfectEnabledFromSlider()
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::IsPixelPerfectEnabledFromSlider : Entry");

            int pixelPerfect = (int)currentUserRegKey.GetValue(pixelPerfectRegValueName, 0);

            if (pixelPerfect == 1)
            { 
                EnableLosslessUI(false);
                return true;
            }
            else
            {
                EnableLossyUI();
                return false;
            }
        }

        /// <summary>
        /// Reuses the single configuration window: shows it when hidden, otherwise brings it
        /// forward.
        /// </summary>
        private void VirtDispConfigFromContextMenu(object sender, EventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::VirtDispConfigFromContextMenu : Entry");

            //The window will close when removed from the screen. Reset in case of close to recreate.
            VirtualDisplayConfigurationUI config = VirtualDisplayConfigurationUI.Instance;
            if (!config.Visible)
                config.Show();
            else
                config.Activate();

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::VirtDispConfigFromContextMenu : Exit");
        }

        /// <summary>
        /// Policy change callback: re-applies the policy and, when it is not AlwaysLossless,
        /// re-registers the shortcut and stores the new id in ParseHotKeys.hotKeyId.
        /// </summary>
        private void CtxGraphicsPolicyEvent(object sender, EventArrivedEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm: CtxGraphicsPolicEvent: Entry");

            if (!IsPixelPerfectEnabledByPolicy())
            {            
                //If not pixel perfect via policy, configure shortcut key again as user has the privilege to toggle as required
                HotKeyManager.UnregisterHotKey(ParseHotKeys.hotKeyId);
                ParseHotKeys.hotKeyId = pHotKey.ConfigureShortcutKey();
            }

            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm: CtxGraphicsPolicEvent: Exit");
        }

        /// <summary>
        /// Trigged by Registry changing event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LlIndicatorRegEvent(object sender, EventArrivedEventArgs e)
        {
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::LlIndicatorRegEvent : Entry");
            SetNotifyIcon();
            GfxStatusIndicatorTracer.Cdf.TraceEntryExit("GfxStatusIndicatorForm::LlIndicatorRegEvent : Exit");
        }

        /// <summary>
        /// Set notifyIcon1 Icon as user options.
        /// </summary>
        private void SetNotifyIcon()
        {
            // Reads LLIndicator from HKLM: exactly 1 gives the lossless icon, anything else the
            // lossy one. A missing key makes GetValue return null and the cast throw; the catch
            // leaves 0, so the lossy icon is shown.
            int isOptimaxOn = 0;
            try
            {
                isOptimaxOn = (int)Microsoft.Win32.Registry.GetValue(@"" + llIndicatorKeyName, llIndicatorRegName, 0);
                GfxStatusIndicatorTracer.Cdf.TraceMsg("LLIndicator value: {0}", isOptimaxOn);
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("SetNotifyIcon:: - {0}", ex.Message);
            }
            if (isOptimaxOn == 1)
            {
                notifyIcon1.Icon = Properties.Resources.LosslessIndicator;
            }
            else
            {
                notifyIcon1.Icon = Properties.Resources.LossyIndicator;
            }
        }

        //This event is triggered when notifyIcon left or middle is clicked
        private void notifyIcon1MouseLeftClick(object sender, MouseEventArgs e)
        {
            // Only a left click opens the slider, and only when the user key and slider window
            // exist.
            GfxStatusIndicatorTracer.Cdf.TraceMsg("GfxStatusIndicatorForm::notifyIcon1MouseLeftClick: Entry");

            if (e.Button == MouseButtons.Left && bValidUserRegKey && imageQualityWinObj != null)
            {
                GfxStatusIndicatorTracer.Cdf.TraceMsg("GfxStatusIndicatorForm::notifyIcon1MouseLeftClick: Slider open");
                // Re-enabled first and then disabled again under AlwaysLossless, so each opening
                // reflects the current policy.
                imageQualityWinObj.Enabled = true;
                imageQualityWinObj.Show(this);
                imageQualityWinObj.Activate();
                imageQualityWinObj.BringToFront();
                imageQualityWinObj.TopMost = true;
                if (getGraphicsPoliciesObj.IsVisualQualitySetToAlwaysLossless())
                {
                    imageQualityWinObj.Enabled = false;
                }

            }
            GfxStatusIndicatorTracer.Cdf.TraceMsg("GfxStatusIndicatorForm::notifyIcon1MouseLeftClick: Exit");
        }

        /// <summary>
        /// Returns "&lt;sid&gt;\SOFTWARE\Obrotro\Graphics" relative to HKEY_USERS, or null when no
        /// SID is available.
        /// </summary>
        private string GetGraphicsRegPath()
        {
            // The returned path is relative to HKEY_USERS.
            string sid = SessionHelper.GetUserSid();
            string regPath = null;

            if (string.IsNullOrEmpty(sid))
                GfxStatusIndicatorTracer.Cdf.TraceErr("GetSid::Null UserSid");
            else
                regPath = sid + @"\SOFTWARE\Obrotro\Graphics";

            return regPath;
        }

        /// <summary>
        /// Opens or creates the user's Graphics key under HKEY_USERS. A null path from
        /// GetGraphicsRegPath makes CreateSubKey throw, so the flag stays false and pixel-perfect
        /// features are disabled.
        /// </summary>
        private void CurrentUserPath()
        {
            try
            {
                string regPath = GetGraphicsRegPath();//Pipe may not be up
                // Thus, we need to access the subkeys of the Users to set values for active sessions and future sessions

                //if CtxgfxExited handler was triggered before, some key may be marked for delete further, so it will not successfully create the subkey
                currentUserRegKey = Registry.Users.CreateSubKey(regPath);

                bValidUserRegKey = true;
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::CurrentUserPath Exception - {0}", ex.Message);
            }
        }

        #region ScreenShare Menu Items
        /// <summary>
        /// Launches the player executable from this process's own folder as the current user; a
        /// missing file or failed launch shows the failure message.
        /// </summary>
        private void viewOthersScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                bool retType = true;
                string launchProcess = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                // Cuts the path at its last backslash: "C:\X\a.exe" becomes "C:\X\" plus the
                // player's file name.
                string twPlayerPath = launchProcess.Substring(0, launchProcess.LastIndexOf('\\')) + "\\TwPlayer.exe";
                if (System.IO.File.Exists(twPlayerPath))
                {
                    if (!LaunchProcessAsCurrentUser.Launch(twPlayerPath))
                    {
                        GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::viewOthersScreenToolStripMenuItem_Click Path: {1}", twPlayerPath);
                        retType = false;
                    }

                }
                else
                {
                    retType = false;
                }

                if (!retType)
                {
                    MessageBox.Show(Properties.Resources.ScreenShare_TwPlayerFailureMessage, Properties.Resources.ScreenShare_Caption, MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::viewOthersScreenToolStripMenuItem_Click Exception - {0}", ex.Message);
            }
        }
        #endregion ScreenShare Menu Items

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container and, with it, the tray icon and menu.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initial NotifyIcon and other items, decides whether checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GfxStatusIndicatorForm));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.graphicsModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.videoCodecToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hardwareEncodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hdx3dproStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageQualityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monitorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.pixelPerfectToggleStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.virtDispConfigStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.screenShareStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startScreenStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopScreenStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewOthersScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mouseandkeyboardStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectionCodeStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            resources.ApplyResources(this.notifyIcon1, "notifyIcon1");
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1MouseLeftClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.graphicsModeToolStripMenuItem,
            this.videoCodecToolStripMenuItem,
            this.hardwareEncodeToolStripMenuItem,
            this.hdx3dproStripMenuItem,
            this.imageQualityToolStripMenuItem,
            this.monitorsToolStripMenuItem,
            this.toolStripSeparator1,
            this.pixelPerfectToggleStripMenuItem,
            this.virtDispConfigStripMenuItem,
            this.screenShareStripMenuItem,
            this.toolStripSeparator2,
            this.helpToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.OpenContext);
            // 
            // graphicsModeToolStripMenuItem
            // 
            this.graphicsModeToolStripMenuItem.Name = "graphicsModeToolStripMenuItem";
            resources.ApplyResources(this.graphicsModeToolStripMenuItem, "graphicsModeToolStripMenuItem");
            // 
            // videoCodecToolStripMenuItem
            // 
            this.videoCodecToolStripMenuItem.Name = "videoCodecToolStripMenuItem";
            resources.ApplyResources(this.videoCodecToolStripMenuItem, "videoCodecToolStripMenuItem");
            // 
            // hardwareEncodeToolStripMenuItem
            // 
            this.hardwareEncodeToolStripMenuItem.Name = "hardwareEncodeToolStripMenuItem";
            resources.ApplyResources(this.hardwareEncodeToolStripMenuItem, "hardwareEncodeToolStripMenuItem");
            // 
            // hdx3dproStripMenuItem
            // 
            this.hdx3dproStripMenuItem.Name = "hdx3dproStripMenuItem";
            resources.ApplyResources(this.hdx3dproStripMenuItem, "hdx3dproStripMenuItem");
            // 
            // imageQualityToolStripMenuItem
            // 
            this.imageQualityToolStripMenuItem.Name = "imageQualityToolStripMenuItem";
            resources.ApplyResources(this.imageQualityToolStripMenuItem, "imageQualityToolStripMenuItem");
            // 
            // monitorsToolStripMenuItem
            // 
            this.monitorsToolStripMenuItem.Name = "monitorsToolStripMenuItem";
            resources.ApplyResources(this.monitorsToolStripMenuItem, "monitorsToolStripMenuItem");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // pixelPerfectToggleStripMenuItem
            // 
            resources.ApplyResources(this.pixelPerfectToggleStripMenuItem, "pixelPerfectToggleStripMenuItem");
            this.pixelPerfectToggleStripMenuItem.Name = "pixelPerfectToggleStripMenuItem";
            this.pixelPerfectToggleStripMenuItem.Click += new System.EventHandler(this.PixelPerfectToggleFromContextMenu);
            // 
            // virtDispConfigStripMenuItem
            // 
            this.virtDispConfigStripMenuItem.Name = "virtDispConfigStripMenuItem";
            resources.ApplyResources(this.virtDispConfigStripMenuItem, "virtDispConfigStripMenuItem");
            this.virtDispConfigStripMenuItem.Click += new System.EventHandler(this.VirtDispConfigFromContextMenu);
            // 
            // screenShareStripMenuItem
            // 
            this.screenShareStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.startScreenStripMenuItem,
            this.stopScreenStripMenuItem,
            this.viewOthersScreenToolStripMenuItem,
            this.toolStripSeparator3,
            this.mouseandkeyboardStripMenuItem,
            this.connectionCodeStripMenuItem});
            this.screenShareStripMenuItem.Name = "screenShareStripMenuItem";
            resources.ApplyResources(this.screenShareStripMenuItem, "screenShareStripMenuItem");
            // 
            // startScreenStripMenuItem
            // 
            this.startScreenStripMenuItem.Name = "startScreenStripMenuItem";
            resources.ApplyResources(this.startScreenStripMenuItem, "startScreenStripMenuItem");
            this.startScreenStripMenuItem.Click += new System.EventHandler(this.startScreenStripMenuItemClick);
            // 
            // stopScreenStripMenuItem
            // 
            resources.ApplyResources(this.stopScreenStripMenuItem, "stopScreenStripMenuItem");
            this.stopScreenStripMenuItem.Name = "stopScreenStripMenuItem";
            this.stopScreenStripMenuItem.Click += new System.EventHandler(this.stoptScreenStripMenuItemClick);
            // 
            // viewOthersScreenToolStripMenuItem
            // 
            this.viewOthersScreenToolStripMenuItem.Name = "viewOthersScreenToolStripMenuItem";
            resources.ApplyResources(this.viewOthersScreenToolStripMenuItem, "viewOthersScreenToolStripMenuItem");
            this.viewOthersScreenToolStripMenuItem.Click += new System.EventHandler(this.viewOthersScreenToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // mouseandkeyboardStripMenuItem
            // 
            resources.ApplyResources(this.mouseandkeyboardStripMenuItem, "mouseandkeyboardStripMenuItem");
            this.mouseandkeyboardStripMenuItem.Name = "mouseandkeyboardStripMenuItem";
            // 
            // connectionCodeStripMenuItem
            // 
            resources.ApplyResources(this.connectionCodeStripMenuItem, "connectionCodeStripMenuItem");
            this.connectionCodeStripMenuItem.Name = "connectionCodeStripMenuItem";
            this.connectionCodeStripMenuItem.Click += new System.EventHandler(this.connectionCodeStripMenuItemClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.HelpToolStripMenuItemClick);
            // 
            // GfxStatusIndicatorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.ControlBox = false;
            this.Name = "GfxStatusIndicatorForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.GfxStatusIndicatorFormLoad);
            this.Disposed += new System.EventHandler(this.CleanUpPixelPerfectEnabledByAlwaysLosslessPolicy);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
