/*
 * Runs the agent's tray presence for one user session. The constructor takes a mutex scoped to the
 * session, so a second instance shows a message and exits. It then fills runtime values, builds
 * the keyboard, mouse, shell, screen-capture and controller helpers, and starts the controller
 * last. Public helper methods marshal through a Windows Forms synchronization context to Internal
 * methods that touch the notify icon, context menu, hooks and hot key. The context menu is rebuilt
 * from settings on each build request, and its items open reusable forms, launch applications,
 * request refreshes or upgrades, or exit. Every exit path ends in ExitApplication, which restores
 * shell defaults, raises ExitRequired, disposes, and may end the program.
 */
namespace Dravenor.Vuem.UiAgent
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using Dravenor.Agents.Configuration;
    using Dravenor.Common.Data;
    using Dravenor.Common.Data.Agent;
    using Dravenor.Common.Forms.Agent;
    using Dravenor.Ui.Elements;
    using Dravenor.Utilities.Common;
    using Dravenor.Utilities.Microsoft.Performances_Management;
    using Dravenor.Utilities.Microsoft.RDS;
    using Dravenor.Utilities.Microsoft.Windows.Helpers;
    using Dravenor.Utilities.Microsoft.Windows.Hooks;
    using Dravenor.Utilities.Microsoft.Windows.Icons_Helpers;
    using Dravenor.Utilities.Utils;
    using Dravenor.Vuem.Agent.Kiosk.Controller;
    using Dravenor.Vuem.Agent.Libraries;
    using Dravenor.Vuem.Agent.Libraries.Common;
    using Dravenor.Vuem.Agent.Logging;
    using Dravenor.Vuem.Common.Libraries;
    using Dravenor.Vuem.Common.Ui;
    using Dravenor.Vuem.SelfServices;
    using Properties;

    public class UiAgentApplicationContext : ApplicationContext, IAgentApplicationContext
    {
        #region Fields

        /// <summary>
        /// Application State value that InsertApplicationsIconsLst marks by laying an exclamation
        /// overlay over the shortcut icon.
        /// </summary>
        private const int CacheCorruptedInvalidApplicationDirectoryState = 2;

        /// <summary>
        /// Held from construction until Dispose. The name ends with the RDS session id, so only one
        /// agent runs per session, while other sessions get their own mutex.
        /// </summary>
        private readonly Mutex _myMutex;
        private readonly ILogger _logger;
        private readonly AgentSettings _agentSettings;
        /// <summary>
        /// Created in the constructor. Invoke and BeginInvoke run callbacks through it, so the
        /// notify icon, menu, hooks and hot key are handled on the thread that built this context.
        /// </summary>
        private readonly SynchronizationContext _syncContext;
        private readonly ShellHelper _shellHelper;
        private readonly IUiAgentController _uiAgentController;
        private readonly IScreenCaptureFrmController _captureFrmController;
        private readonly SettingsHelper _settingsHelper;
        /// <summary>
        /// Not readonly because RegisterHotKey creates it and ReleaseHotKey disposes it and sets it
        /// back to null. Null means no hot key is registered.
        /// </summary>
        private HotKeyController _hotKeyController;
        private readonly KeyboardHelper _keyboardHelper;
        private readonly MouseHelper _mouseHelper;
        private readonly IContainer _notifyIconContainer;
        private readonly IContainer _contextMenuContainer;
        /// <summary>
        /// These form fields each hold at most one live form. The matching handler creates a new
        /// form only when the field is null or the old form has been disposed.
        /// </summary>
        private ManagePrintersFrm _prnMgmt;
        private ManageApplicationsFrm _appsMgmt;
        private ResetActionsFrm _resetActionsMgmt;
        private MainAboutBoxFrm _aboutFrm;
        private ToolStripMenuItem _appsMenuItem;
        /// <summary>
        /// Null until ShowNotificationIconInternal runs, and set back to null by
        /// RemoveNotificationIconInternal. Most icon methods return early while it is null.
        /// </summary>
        private NotifyIcon _vuemAgentNotify;
        /// <summary>
        /// Built once and shared with every notify icon created. It starts disabled and is enabled
        /// only after BuildAgentContextMenuInternal has filled it.
        /// </summary>
        private readonly ContextMenuStrip _vuemAgentContextMenu;
        /// <summary>
        /// Kept as the master copy: the notify icon gets a clone, and this instance serves as the
        /// icon of the exit and refresh dialogs.
        /// </summary>
        private readonly Icon _myNotifyIcon = Resources.monitor_sidebar;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Replaced with a new proxy client on every upgrade request and on every flag clear. The
        /// finally blocks close it if it is still open.
        /// </summary>
        protected AgentProxyClient RequestExecutor { get; set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// When true, ExitApplication disposes this context but skips Program.Exit, so the hosting
        /// program keeps running.
        /// </summary>
        public bool SuppressProgramExit { get; set; }

        /// <summary>
        /// True in the desktop (WinLogon) context. In a published-application context it is true
        /// only when the setting to hide the icon there is false.
        /// </summary>
        private bool ShowSystrayIcon
        {
            get
            {
                return _agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.WinLogonContext
                       || _agentSettings.PublishedResourcesBehavior.HideUiAgentIconInPublishedApplications == false;
            }
        }

        private static string AssemblyDirectory
        {
            get
            {
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised only after the unlock dialog opened by the hot key returns Yes.
        /// </summary>
        public event Action ProcessLauncherUnlocked;

        /// <summary>
        /// Raised only after the lock dialog opened by the hot key returns Yes.
        /// </summary>
        public event Action ProcessLauncherLocked;

        /// <summary>
        /// Raised by ExitApplication before Dispose, so subscribers run while the controller, hooks
        /// and icon still exist.
        /// </summary>
        public event Action ExitRequired;

        #endregion Events

        #region Constructor

        /// <summary>
        /// The order of steps matters. The logger and settings come first, because everything else
        /// logs or reads settings. The RDS session id must be known before the mutex is created,
        /// because the mutex name uses it. The controller starts only after every helper it
        /// receives exists.
        /// </summary>
        public UiAgentApplicationContext(bool suppressExit)
        {
            _logger = new Logger();
            _agentSettings = new AgentSettings(_logger);
            (_logger as Logger).Settings = _agentSettings;
            SuppressProgramExit = suppressExit;
            _syncContext = new WindowsFormsSynchronizationContext();
            _agentSettings.RuntimeValues.ComponentsPath = AssemblyDirectory;
            _agentSettings.RuntimeValues.AgentStartTime = DateTime.UtcNow;

            RetrieveCurrentUserSid();
            RetrieveAgentRdsProperties();

            // The "Local\" prefix limits the name to the current session namespace, and the
            // session id suffix separates RDS sessions further. If RetrieveAgentRdsProperties
            // failed, the suffix is whatever RdsSessionId already held.
            _myMutex = new Mutex(false, "Local\\VUEMAgent-InstanceCheck" + _agentSettings.RuntimeValues.RdsSessionId);

            DevExpressHelper.ApplyThemeFromRegistry();

            var hasInstanceHandle = false;
            try
            {
                // Waits up to one second for ownership. If WaitOne throws, the flag stays false,
                // so the process treats the failure like a running instance and exits.
                hasInstanceHandle = _myMutex.WaitOne(1000, true);
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Check VUEMAgent Instance exception, message is " + exception.Message);
            }

            if (hasInstanceHandle == false)
            {
                // The message is shown while the mutex is not owned. ExitThread and
                // Environment.Exit(0) then stop the process, so nothing below runs for a second
                // instance.
                ShowOneInstanceAllowedMessage();
                ExitThread();
                Environment.Exit(0);
            }

            _notifyIconContainer = new Container();
            _contextMenuContainer = new Container();
            _vuemAgentContextMenu = new ContextMenuStrip(_contextMenuContainer)
            {
                Enabled = false
            };

            var agentHelper = new VuemAgentHelper(_logger, _agentSettings);
            // The desktop check decides between the two shell contexts. This value drives
            // ShowSystrayIcon, the availability of the applications menu, and whether
            // ExitApplication restores shell defaults.
            _agentSettings.RuntimeValues.ShellExecutionContext = agentHelper.IsRunningInaDesktop()
                ? ShellExecutionContext.WinLogonContext
                : ShellExecutionContext.PublishedApplicationContext;

            _keyboardHelper = new KeyboardHelper(_agentSettings);
            _mouseHelper = new MouseHelper(_agentSettings);
            _shellHelper = new ShellHelper(_logger, _agentSettings);
            _captureFrmController = new ScreenCaptureFrmController(_logger, _agentSettings, this);
            _uiAgentController = new UiAgentController(_logger, _agentSettings, this, _shellHelper);
            _settingsHelper = new SettingsHelper();

            // This subscription makes a logoff or shutdown run the same exit path as the Exit menu
            // item.
            Microsoft.Win32.SystemEvents.SessionEnding += SessionEndingListener;

            _uiAgentController.Start();
        }

        /// <summary>
        /// Shows a modal, skinned box with a single localized OK button. The constructor calls it
        /// before the notify icon or menu exist.
        /// </summary>
        protected void ShowOneInstanceAllowedMessage()
        {
            var txtOkButton = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmOk);

            var flexInstanceMsg = new flexMsgBox(_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.OnlyOneAgentInstanceAllowed), "Workspace Environment Management Agent", MessageBoxIcon.Hand, _agentSettings.Branding.UiAgentSkinName);
            flexInstanceMsg.SetButtons(new[] { txtOkButton }, new[] { DialogResult.OK }, 2);
            flexInstanceMsg.SetMinSize(200, 100);
            flexInstanceMsg.Icon = Resources.monitor_sidebar;
            flexInstanceMsg.ShowDialog();
        }

        #endregion Constructor

        #region HiddenMethods

        /// <summary>
        /// UI Menus :: VuemAgentNotifyOnScreenCapture handler
        /// </summary>
        protected void VuemAgentNotifyOnScreenCapture(object sender, EventArgs e)
        {
            _captureFrmController.ShowInStaThread();
        }

        /// <summary>
        /// Shares its logic with the public StartPrinterManagement, so the menu item and other
        /// callers reuse the same printer form.
        /// </summary>
        protected void VuemAgentNotifyOnManagePrinters(object sender, EventArgs e)
        {
            StartPrinterManagement();
        }

        protected void VuemAgentNotifyOnManageApplications(object sender, EventArgs e)
        {
            try
            {
                // Reuses the open form. A closed form is disposed, so a new one is built and
                // hooked to FormsClosingListener, which trims memory when it closes.
                if ((_appsMgmt == null) || _appsMgmt.IsDisposed)
                {
                    _appsMgmt = new ManageApplicationsFrm(_logger, _agentSettings);
                    _appsMgmt.FormClosing += FormsClosingListener;
                }
                
                _appsMgmt.Show();
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// The menu is disabled first so the upgrade can't be requested twice. It is enabled again
        /// by the catch in ProcessUpgradeRequest or by UpgradeUpToDate.
        /// </summary>
        protected void VuemAgentNotifyOnUpgrade(object sender, EventArgs e)
        {
            try
            {
                DisableContextMenu();
                ProcessUpgradeRequest();
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        protected void VuemAgentNotifyOnAbout(object sender, EventArgs e)
        {
            try
            {
                if ((_aboutFrm == null) || _aboutFrm.IsDisposed)
                {
                    _aboutFrm = new MainAboutBoxFrm(_agentSettings.LocalizationHelper);
                    _aboutFrm.FormClosing += FormsClosingListener;
                }
                _aboutFrm.Show();
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// Runs a Service-context split refresh, and only after the user answers Yes in the
        /// confirmation dialog.
        /// </summary>
        protected void VuemAgentNotifyOnRefresh(object sender, EventArgs e)
        {
            if (GetRefreshConfirmation() == DialogResult.Yes)
            {
                _uiAgentController.DoAsyncSafeRefresh(AgentExecutionContext.Service, AgentRefreshType.Split);
            }
        }

        protected void VuemAgentNotifyOnResetActions(object sender, EventArgs e)
        {
            try
            {
                if ((_resetActionsMgmt == null) || _resetActionsMgmt.IsDisposed)
                {
                    _resetActionsMgmt = new ResetActionsFrm(_logger, _agentSettings);
                    _resetActionsMgmt.FormClosing += FormsClosingListener;
                }
                _resetActionsMgmt.Show();
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// Process.Start opens the configured help link with the shell's default handler. The menu
        /// item is enabled only when the link is not empty, and any launch error is logged.
        /// </summary>
        protected void VuemAgentNotifyOnHelp(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(_agentSettings.Helpdesk.UiAgentHelpLink);
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        protected void VuemAgentNotifyOnCustom(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(_agentSettings.Helpdesk.UiAgentCustomLink);
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        protected void VuemAgentNotifyOnExit(object sender, EventArgs e)
        {
            ExitApplicationWithConfirmation();
        }

        /// <summary>
        /// Tag holds the application id that InsertApplicationsIconsLst stored. It is parsed back
        /// as a long and matched against the complete application list before launch. Parse and
        /// launch errors are logged, not thrown.
        /// </summary>
        protected void ApplicationShortcutItemOnClick(object sender, EventArgs e)
        {
            try
            {
                var menuItem = sender as ToolStripMenuItem;
                if (menuItem == null)
                {
                    return;
                }
                var appId = long.Parse(menuItem.Tag.ToString());
                var app = _agentSettings.CompleteApplicationList.FirstOrDefault(p => p.IdApplication == appId);
                var appLauncher = new ApplicationLauncher(_logger, _agentSettings);
                appLauncher.Run(app);
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Does nothing if an icon already exists or the context is disposed, so repeated calls
        /// never create a second tray icon.
        /// </summary>
        protected void ShowNotificationIconInternal()
        {
            if ((_vuemAgentNotify != null) || IsDisposed)
            {
                return;
            }
            // Gets a clone of the master icon because RemoveNotificationIconInternal disposes the
            // notify icon's Icon, and _myNotifyIcon must stay usable for dialogs.
            _vuemAgentNotify = new NotifyIcon(_notifyIconContainer)
            {
                Visible = false,
                Icon = (Icon)_myNotifyIcon.Clone(),
                ContextMenuStrip = _vuemAgentContextMenu
            };
            
            // Made visible only after the icon and menu are assigned, so the tray never shows a
            // blank entry.
            _vuemAgentNotify.Visible = true;
        }

        /// <summary>
        /// Hides the icon, then disposes the cloned image and the NotifyIcon before clearing the
        /// field, which lets ShowNotificationIconInternal create a new one. Exceptions are
        /// swallowed, and in that case the field may stay set.
        /// </summary>
        protected void RemoveNotificationIconInternal()
        {
            if (_vuemAgentNotify == null)
            {
                return;
            }
            
            try
            {
                _vuemAgentNotify.Visible = false;
                _vuemAgentNotify.Icon.Dispose();
                _vuemAgentNotify.Icon = null;
                _vuemAgentNotify.Dispose();
                _vuemAgentNotify = null;
            }
            catch (Exception)
            {
                
            }
        }

        protected void SetIconTextInternal(string iconText)
        {
            if (_vuemAgentNotify == null)
            {
                return;
            }

            // Sets the NotifyIcon tooltip text. WinForms rejects text longer than its limit with
            // an exception.
            _vuemAgentNotify.Text = iconText;
        }

        protected void ShowBalloonTipInternal(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon)
        {
            if ((_vuemAgentNotify == null) || IsDisposed)
            {
                return;
            }

            _vuemAgentNotify.ShowBalloonTip(timeout, tipTitle, tipText, tipIcon);
        }

        /// <summary>
        /// Always clears the old items first. A normal build with a hidden icon removes the icon
        /// and returns without enabling the menu. Otherwise the normal or error items are added and
        /// the menu is enabled.
        /// </summary>
        protected void BuildAgentContextMenuInternal(bool isError)
        {
            CloseAndClearContextMenu();

            if (isError == false)
            {
                if (ShowSystrayIcon == false)
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), "Systray Icon configured to be hidden in published applications -> Disabling Icon and Exiting context menu constructor");
                    }

                    RemoveNotificationIconInternal();

                    return;
                }

                BuildStandardContextMenu();
            }
            else
            {
                BuildErrorContextMenu();
            }

            EnableContextMenuInternal();
        }

        /// <summary>
        /// Closes an open drop-down before removing its items, so a menu the user is viewing is not
        /// emptied in place.
        /// </summary>
        protected void CloseAndClearContextMenu()
        {
            _vuemAgentContextMenu.Close();
            _vuemAgentContextMenu.Items.Clear();
        }

        protected void EnableContextMenuInternal()
        {
            _vuemAgentContextMenu.Enabled = true;
        }

        protected void DisableContextMenuInternal()
        {
            _vuemAgentContextMenu.Enabled = false;
        }

        /// <summary>
        /// In error mode the self-service items are built with state false, so they are disabled or
        /// left out. Refresh, About and Exit keep their usual rules, and application shortcuts are
        /// not added.
        /// </summary>
        protected void BuildErrorContextMenu()
        {
            BuildSelfServicesContextMenu(false);
            BuildBaseContextMenu(false);
        }

        /// <summary>
        /// The application shortcuts are added last because InsertApplicationsIconsLst puts its
        /// submenu at index 0, above the items already built.
        /// </summary>
        protected void BuildStandardContextMenu()
        {
            BuildSelfServicesContextMenu();
            BuildBaseContextMenu();

            InsertApplicationsIconsLst();
        }

        /// <summary>
        /// state is false only for the error menu. The capture item is then disabled, the reset
        /// item is omitted, and the applications and printers items are disabled.
        /// </summary>
        protected void BuildSelfServicesContextMenu(bool state = true)
        {
            // Screen Capture
            if (_agentSettings.ScreenCapture.AgentAllowScreenCapture)
            {
                var menuScreenCapture = new ToolStripMenuItem
                {
                    Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ScreenCaptureMenuItem),
                    Enabled = state
                };
                menuScreenCapture.Click += VuemAgentNotifyOnScreenCapture;
                _vuemAgentContextMenu.Items.Add(menuScreenCapture);
            }

            // Reset Cached Actions
            if (_agentSettings.UiAgentOptions.AgentAllowUsersToResetCachedActions && state)
            {
                var menuResetActions = new ToolStripMenuItem
                {
                    Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ResetActions)
                };
                menuResetActions.Click += VuemAgentNotifyOnResetActions;
                _vuemAgentContextMenu.Items.Add(menuResetActions);
            }

            // Application Management
            var menuApplications = new ToolStripMenuItem
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ManageApplicationsMenuItem),
                Enabled = _agentSettings.UiAgentOptions.AgentAllowUsersToManageApplications
                          && _agentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.WinLogonContext
                          && state
            };
            menuApplications.Click += VuemAgentNotifyOnManageApplications;
            _vuemAgentContextMenu.Items.Add(menuApplications);

            // Printer Management
            var menuPrinters = new ToolStripMenuItem
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ManagePrintersMenuItem),
                Enabled = _agentSettings.UiAgentOptions.AgentAllowUsersToManagePrinters && state
            };
            menuPrinters.Click += VuemAgentNotifyOnManagePrinters;
            _vuemAgentContextMenu.Items.Add(menuPrinters);
        }

        /// <summary>
        /// Refresh and About are always enabled. Help and Custom depend on a link being configured
        /// and on state. Upgrade and Exit depend on the user's rights.
        /// </summary>
        protected void BuildBaseContextMenu(bool state = true)
        {
            // Refresh
            var menuRefresh = new ToolStripMenuItem
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.RefreshMenuItem)
            };
            menuRefresh.Click += VuemAgentNotifyOnRefresh;
            _vuemAgentContextMenu.Items.Add(menuRefresh);

            // Help
            var menuHelp = new ToolStripMenuItem
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.HelpMenuItem),
                Enabled = string.IsNullOrEmpty(_agentSettings.Helpdesk.UiAgentHelpLink) == false && state
            };
            menuHelp.Click += VuemAgentNotifyOnHelp;
            _vuemAgentContextMenu.Items.Add(menuHelp);

            // Custom
            if (string.IsNullOrEmpty(_agentSettings.Helpdesk.UiAgentCustomLink) == false)
            {
                var menuCustom = new ToolStripMenuItem
                {
                    Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.CustomMenuItem),
                    Enabled = string.IsNullOrEmpty(_agentSettings.Helpdesk.UiAgentCustomLink) == false && state
                };
                menuCustom.Click += VuemAgentNotifyOnCustom;
                _vuemAgentContextMenu.Items.Add(menuCustom);
            }

            //Enable upgrade button to be visible to cloud user
            if (VuemValues.IsCloudAgent)
            {
                // The item exists only when the machine registry value reads "1". Even then it is
                // shown only to a local administrator with manual upgrade enabled.
                if (_settingsHelper.GetMachineSavedStringRegistryValue("AgentUpgradeToggle") == "1")
                {
                    var menuUpgrade = new ToolStripMenuItem()
                    {
                        Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.UpgradeMenuItem),
                        Visible = _agentSettings.RuntimeValues.IsCurrentUserLocalAdmin && _agentSettings.AgentUpgrade.EnableManualUpgrade
                    };
                    menuUpgrade.Click += VuemAgentNotifyOnUpgrade;
                    _vuemAgentContextMenu.Items.Add(menuUpgrade);
                }
                
            }

            // About
            var menuAbout = new ToolStripMenuItem
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.AboutMenuItem)
            };
            menuAbout.Click += VuemAgentNotifyOnAbout;
            _vuemAgentContextMenu.Items.Add(menuAbout);

            // Exit
            var menuExit = new ToolStripMenuItem()
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitMenuItem)
            };
            menuExit.Click += VuemAgentNotifyOnExit;

            // Enabled for everyone when exit is not restricted to admins. Otherwise it is enabled
            // only for a local administrator when exit is not prevented for admins. For example,
            // with admins-only true and prevent false, a non-admin sees it disabled and an admin
            // sees it enabled.
            menuExit.Enabled = _agentSettings.UiAgentOptions.AgentExitForAdminsOnly == false || (_agentSettings.RuntimeValues.IsCurrentUserLocalAdmin && _agentSettings.UiAgentOptions.AgentPreventExitForAdmins == false);

            _vuemAgentContextMenu.Items.Add(menuExit);
        }

        protected void InsertApplicationsIconsLst()
        {
            // Returns before the submenu is created when shortcuts are disabled. _appsMenuItem
            // then keeps the value from any earlier build.
            if (_agentSettings.UiAgentOptions.AgentEnableApplicationsShortcuts == false)
            {
                if (_agentSettings.AgentLogs.AgentDebugMode)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(), "AgentEnableApplicationsShortcuts disabled -> Exiting");
                }

                return;
            }
            
            // Icons Menus
            _appsMenuItem = new ToolStripMenuItem
            {
                Text = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ApplicationsShortcutsMenuItem),
                Enabled = true
            };
            
            // A null or empty list leaves the new submenu built but never added to the context
            // menu.
            if ((_agentSettings.CompleteApplicationList == null) || (_agentSettings.CompleteApplicationList.Count <= 0))
            {
                return;
            }
            
            foreach (var app in _agentSettings.CompleteApplicationList)
            {
                // Each application is wrapped in its own try, so a bad icon or name is logged and
                // the remaining applications are still listed.
                try
                {
                    if (_agentSettings.AgentLogs.AgentDebugMode)
                    {
                        _logger.AddEvent(MiscUtils.GetCodePath(), $"Processing Application Context Menu Shortcut -> {app.Name} (Id:{app.IdApplication})");
                    }

                    // IconStream holds a Base64 string that is decoded to an Image. For corrupted
                    // applications, that image is replaced by a copy with an exclamation overlay.
                    Image appIconStream = new Base64Conversion().ImageFromBase64String(app.IconStream);

                    // Check app state and add the mask for non valid ones
                    if (app.State == CacheCorruptedInvalidApplicationDirectoryState)
                    {
                        appIconStream = ImageTools.OverlayImage(appIconStream, Resources.exclamation);
                    }

                    var menuItemApp = new ToolStripMenuItem
                    {
                        Text = app.DisplayName,
                        Image = appIconStream,
                        ImageScaling = ToolStripItemImageScaling.SizeToFit,
                        Tag = app.IdApplication
                    };
                    menuItemApp.Click += ApplicationShortcutItemOnClick;
                    _appsMenuItem.DropDownItems.Add(menuItemApp);
                }
                catch (Exception ex)
                {
                    _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                }
                _vuemAgentContextMenu.Items.Insert(0, _appsMenuItem);
            }
        }

        #endregion Internal Methods

        #region Helpers


        /// <summary>
        /// Call ShowNotificationIcon() if needed
        /// </summary>
        public void ShowNotificationIconIfNeeded()
        {
            // The icon is shown only when ShowSystrayIcon is true. ShowNotificationIcon itself
            // does not check this.
            if (ShowSystrayIcon == false)
            {
                return;
            }

            ShowNotificationIcon();
        }

        /// <summary>
        /// Post queues the callback without waiting. The state passed is null, so DynamicInvoke
        /// gets no arguments, and callers must pass delegates with no parameters, using closures
        /// for arguments.
        /// </summary>
        public void BeginInvoke(Delegate callback)
        {
            _syncContext.Post(state => callback.DynamicInvoke((object[])state), null);
        }

        /// <summary>
        /// Send blocks until the callback finishes on the context thread. Exceptions from the
        /// callback reach the caller of Invoke.
        /// </summary>
        public void Invoke(Delegate callback)
        {
            _syncContext.Send(state => callback.DynamicInvoke((object[])state), null);
        }

        public void ShowNotificationIcon()
        {
            Invoke(new Action(ShowNotificationIconInternal));
        }

        public void RemoveNotificationIcon()
        {
            Invoke(new Action(RemoveNotificationIconInternal));
        }

        /// <summary>
        /// Wrapping the call in a closure captures iconText, so the parameterless delegate rule of
        /// Invoke is kept.
        /// </summary>
        public void SetIconText(string iconText)
        {
            Invoke(new Action(() => SetIconTextInternal(iconText)));
        }

        public void SetIconProcessingText()
        {
            SetIconText(GetNotificationIconText(true));
        }

        public void SetIconStandardText()
        {
            SetIconText(GetNotificationIconText());
        }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon)
        {
            Invoke(new Action(() => ShowBalloonTipInternal(timeout, tipTitle, tipText, tipIcon)));
        }

        public void EnableMouseHook()
        {
            Invoke(new Action(EnableMouseHookInternal));
        }

        public void ReleaseMouseHook()
        {
            Invoke(new Action(ReleaseMouseHookInternal));
        }

        public void EnsureMouseHookState()
        {
            Invoke(new Action(EnsureMouseHookStateInternal));
        }

        public void EnableKeyboardHook(bool lockAltTab)
        {
            Invoke(new Action(() => EnableKeyboardHookInternal(lockAltTab)));
        }

        public void ReleaseKeyboardHook()
        {
            Invoke(new Action(ReleaseKeyboardHookInternal));
        }

        public void EnsureKeyboardHookState()
        {
            Invoke(new Action(EnsureKeyboardHookStateInternal));
        }

        /// <summary>
        /// Shows a 60-second warning balloon with the localized "already executing" text. Like
        /// every balloon here, it does nothing when no icon exists.
        /// </summary>
        public void ShowProcessAlreadyExecutingMessage()
        {
            ShowBalloonTip(60000, "Workspace Environment Management Agent", $"{_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.ProcessingAlreadyExecuting)}", ToolTipIcon.Warning);
        }

        public void ShowDefaultErrorOccuredMessage()
        {
            ShowBalloonTip(60000, "Workspace Environment Management Agent", $"{_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.ErrorOccured)}", ToolTipIcon.Error);
        }

        /// <summary>
        /// These menu wrappers return at once after disposal, so late controller calls don't touch
        /// the disposed menu.
        /// </summary>
        public void EnableContextMenu()
        {
            if (IsDisposed)
            {
                return;
            }
            Invoke(new Action(EnableContextMenuInternal));
        }

        public void DisableContextMenu()
        {
            if (IsDisposed)
            {
                return;
            }
            Invoke(new Action(DisableContextMenuInternal));
        }


        public void BuildAgentContextMenu(bool isError)
        {
            if (IsDisposed)
            {
                return;
            }
            Invoke(new Action(() => BuildAgentContextMenuInternal(isError)));
        }

        /// <summary>
        /// Asks Windows to trim the working set of this process. The call runs after each
        /// self-service form closes, and failures are only logged.
        /// </summary>
        public void MinimizeUsedMemory()
        {
            try
            {
                Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt.ProcessUtilities.EmptyProcessWorkingSetById((uint)System.Diagnostics.Process.GetCurrentProcess().Id);
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// The null check runs before marshalling. A second call returns without registering again,
        /// so only the first combination of keys stays active until ReleaseHotKey.
        /// </summary>
        public void RegisterHotKey(HotKeyModifierKeys modifierKeys, System.Windows.Forms.Keys keys)
        {
            if (_hotKeyController != null)
            {
                return;
            }

            Invoke(new Action(() =>
            {
                _hotKeyController = new HotKeyController();

                _hotKeyController.KeyPressed += HotKeyControllerOnKeyPressed;
                
                _hotKeyController.RegisterHotKey(modifierKeys,  keys);
            }));
        }

        /// <summary>
        /// Unsubscribes before disposing, so no key press reaches the handler after disposal, then
        /// clears the field so RegisterHotKey can run again.
        /// </summary>
        public void ReleaseHotKey()
        {
            if (_hotKeyController == null)
            {
                return;
            }
            Invoke(new Action(() =>
            {
                _hotKeyController.KeyPressed -= HotKeyControllerOnKeyPressed;

                _hotKeyController.Dispose();

                _hotKeyController = null;
            }));
        }

        public void ExitApplicationWithConfirmation()
        {
            if (GetExitConfirmation() == DialogResult.Yes)
            {
                ExitApplication();
            }
        }

        public void ExitApplicationWithoutConfirmation()
        {
            ExitApplication();
        }

        /// <summary>
        /// Always re-enables the menu that VuemAgentNotifyOnUpgrade disabled. The "up to date"
        /// balloon is shown only on success.
        /// </summary>
        public void UpgradeUpToDate(bool isSuccess)
        {
            EnableContextMenu();

            if (isSuccess == true)
            {
                ShowBalloonTip(30000, "Workspace Environment Management Agent", $"{_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.AgentUpToDateContent)}", ToolTipIcon.Info);
            }
        }

        public void UpgradeStart()
        {
            ShowBalloonTip(30000, "Workspace Environment Management Agent", $"{_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.AgentUpgradeInProgressContent)}", ToolTipIcon.Info);
        }

        public void UpgradeRestart()
        {
            ShowBalloonTip(30000, "Workspace Environment Management Agent", $"{_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.AgentUpgradeRestartContent)}", ToolTipIcon.Info);
        }

        #endregion Helpers

        #region SelfServices

        /// <summary>
        /// Opens the capture form on the calling thread. The isSaveButtonDisabled argument is not
        /// read here.
        /// </summary>
        public void StartScreenCapture(bool isSaveButtonDisabled)
        {
            _captureFrmController.ShowInCallerThread();
        }

        public void StartPrinterManagement()
        {
            try
            {
                if ((_prnMgmt == null) || _prnMgmt.IsDisposed)
                {
                    _prnMgmt = new ManagePrintersFrm(_logger, _agentSettings);
                    _prnMgmt.FormClosing += FormsClosingListener;
                }
                _prnMgmt.Show();
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// Builds a skinned, top-most modal dialog with localized Yes and No buttons. The caller
        /// acts only when the result is DialogResult.Yes.
        /// </summary>
        public DialogResult GetExitConfirmation()
        {
            var captionConfirmExit = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ExitdlgCaption);
            var textConfirmExit = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.Exitdlg);
            var txtYesExitUi = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmYes);
            var txtNoExitUi = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmNo);


            var flexExitMsg = new flexMsgBox(textConfirmExit, captionConfirmExit, MessageBoxIcon.Question, _agentSettings.Branding.UiAgentSkinName);
            flexExitMsg.SetButtons(new[] { txtYesExitUi, txtNoExitUi},new[] { DialogResult.Yes, DialogResult.No },2);
            flexExitMsg.SetMinSize(200, 100);
            flexExitMsg.Icon = _myNotifyIcon;
            flexExitMsg.TopMost = true;
            return flexExitMsg.ShowDialog();
        }

        public DialogResult GetRefreshConfirmation()
        {
            var captionConfirmRefresh = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.RefreshdlgCaption);
            var textConfirmRefresh = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.Refreshdlg);
            var txtYesExitUi = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmYes);
            var txtNoExitUi = _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.DlgConfirmNo);

            var flexExitMsg = new flexMsgBox(textConfirmRefresh, captionConfirmRefresh, MessageBoxIcon.Question, _agentSettings.Branding.UiAgentSkinName);
            flexExitMsg.SetButtons(new[] { txtYesExitUi, txtNoExitUi }, new[] { DialogResult.Yes, DialogResult.No }, 2);
            flexExitMsg.SetMinSize(200, 100);
            flexExitMsg.Icon = _myNotifyIcon;
            flexExitMsg.TopMost = true;
            return flexExitMsg.ShowDialog();
        }

        #endregion SelfServices

        #region Notifications

        /// <summary>
        /// Adds the balloon-click handler, then shows "restored" when online. When offline, the
        /// "lost" balloon appears only if offline mode is enabled and the cache is ready. Otherwise
        /// no balloon is shown, but the handler stays attached.
        /// </summary>
        public void NotifyNetworkStatusChanged()
        {
            if ((_vuemAgentNotify == null) || IsDisposed)
            {
                return;
            }

            _vuemAgentNotify.BalloonTipClicked += VuemAgentNotifyOnBalloonTipClicked;

            if (_agentSettings.RuntimeValues.ConnectivityState == ConnectivityState.Online)
            {
                ShowBalloonTip(30000, _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ConnectionRestoredTitle), _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ConnectionAvailableBalloonText), ToolTipIcon.Info);
            }
            else if (_agentSettings.OfflineMode.OfflineModeEnabled && _agentSettings.RuntimeValues.IsCacheReady)
            {
                ShowBalloonTip(30000, _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ConnectionLostTitle), _agentSettings.LocalizationHelper.GetstrUiAgentMenuItem(UiAgentMenuItems.ConnectionNotAvailableBalloonText), ToolTipIcon.Warning);
            }
        }

        /// <summary>
        /// Detaches itself on the first click, then starts the same Service-context split refresh
        /// as the Refresh menu item.
        /// </summary>
        private void VuemAgentNotifyOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            _vuemAgentNotify.BalloonTipClicked -= VuemAgentNotifyOnBalloonTipClicked;
            _uiAgentController.DoAsyncSafeRefresh(AgentExecutionContext.Service, AgentRefreshType.Split);
        }

        #endregion Notifications

        #region Overriden Methods

        /// <summary>
        /// Runs once, guarded by IsDisposed. The mutex is released first so a new instance can
        /// start. The controller is stopped before hooks are released, and the containers dispose
        /// the menu and any notify icon they own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                ReleaseMutex();
                _uiAgentController.Stop();
                ReleaseKeyboardHookInternal();
                ReleaseMouseHookInternal();
                _contextMenuContainer.Dispose();
                _notifyIconContainer.Dispose();
            }

            IsDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// BeginInvoke queues the exit on the context thread instead of running it inside the
        /// system event callback.
        /// </summary>
        protected void SessionEndingListener(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            BeginInvoke(new Action(ExitApplication));
        }

        #endregion Overriden Methods

        #region Kiosk controller


        protected void EnableMouseHookInternal()
        {
            _mouseHelper.Set();
        }

        protected void ReleaseMouseHookInternal()
        {
            _mouseHelper.Release();
        }

        /// <summary>
        /// lockAltTab is forwarded to the keyboard helper. The public EnableKeyboardHook wrapper
        /// captures it in a closure.
        /// </summary>
        protected void EnableKeyboardHookInternal(bool lockAltTab)
        {
            _keyboardHelper.Set(lockAltTab);
        }
        
        /// <summary>
        /// These EnsureState methods always pass false. They are reached only through the public
        /// Ensure wrappers on the context thread.
        /// </summary>
        private void EnsureMouseHookStateInternal()
        {
            _mouseHelper.EnsureState(false);
        }

        protected void ReleaseKeyboardHookInternal()
        {
            _keyboardHelper.Release();
        }
        
        private void EnsureKeyboardHookStateInternal()
        {
            _keyboardHelper.EnsureState(false);
        }

        #endregion Kiosk controller

        #region Upgrade Notification / Request

        /// <summary>
        /// Runs only for a cloud agent that has a recorded previous version. A running assembly
        /// version that differs from it means an upgrade has finished. Version.Parse throws on a
        /// malformed string, and that exception is not caught here.
        /// </summary>
        public void CheckBuildVersion()
        {
            if (VuemValues.IsCloudAgent && (string.IsNullOrEmpty(VuemValues.PreAgentVersion) == false) && (Assembly.GetExecutingAssembly().GetName().Version != Version.Parse(VuemValues.PreAgentVersion)))
            {
                //clear flag first.
                ClearUpgradeFlag();

                ShowBalloonTip(30000, "Workspace Environment Management Agent", $"{_agentSettings.LocalizationHelper.GetstrAgentProcessState(AgentProcess.AgentUpgradeDoneContent)}", ToolTipIcon.Info);
            }
        }
        
        /// <summary>
        /// Opens a new proxy client and returns the service's answer. On an exception it logs,
        /// re-enables the menu and returns false. The finally block closes the client if it is
        /// still open.
        /// </summary>
        public bool ProcessUpgradeRequest()
        {
            try
            {
                RequestExecutor = new AgentProxyClient(_logger);
                RequestExecutor.Open();

                return RequestExecutor.ProcessUpgradeRequest();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                EnableContextMenu();

                return false;
            }
            finally
            {
                if (RequestExecutor.IsOpened)
                {
                    RequestExecutor.Close();
                }
            }
        }

        /// <summary>
        /// Uses the same open, call and close pattern as ProcessUpgradeRequest, but does not touch
        /// the menu on failure.
        /// </summary>
        public bool ClearUpgradeFlag()
        {
            try
            {
                RequestExecutor = new AgentProxyClient(_logger);
                RequestExecutor.Open();

                return RequestExecutor.ClearUpgradeFlag();
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
            finally
            {
                if (RequestExecutor.IsOpened)
                {
                    RequestExecutor.Close();
                }
            }
        }

        #endregion Upgrade Notification / Request

        #region Helpers 
        
        protected string GetNotificationIconText(bool isProcessing = false)
        {
            // The text is the fixed prefix plus the machine name, with the localized processing
            // label in parentheses appended with no space, for example "Obrotro WEM Agent -
            // PC01(<label>)".
            var notifyBaloonTipText = $"Obrotro WEM Agent - {Environment.MachineName}";

            if (isProcessing)
            {
                notifyBaloonTipText += $"({_agentSettings.LocalizationHelper.GetItemByName("AgentStepProcessingDlg")})";
            }

            return notifyBaloonTipText;
        }

        /// <summary>
        /// U opens the unlock dialog and L opens the lock dialog. Each event is raised only when
        /// its dialog returns Yes. The using blocks dispose each dialog after it closes, and
        /// modifier keys are not checked here.
        /// </summary>
        protected void HotKeyControllerOnKeyPressed(KeyPressedEventArgs keyPressedEventArgs)
        {
            if (keyPressedEventArgs.Key == System.Windows.Forms.Keys.U)
            {
                using (var passForm = new FrmKioskUnlock(_logger, _agentSettings) { TopMost = true })
                {
                    if (passForm.ShowDialog() == DialogResult.Yes)
                    {
                        OnProcessLauncherUnlocked();
                    }
                }
            }

            if (keyPressedEventArgs.Key == System.Windows.Forms.Keys.L)
            {
                using (var passForm = new FrmKioskLock(_agentSettings) { TopMost = true })
                {
                    if (passForm.ShowDialog() == DialogResult.Yes)
                    {
                        OnProcessLauncherLocked();
                    }
                }
            }
        }

        protected void OnProcessLauncherUnlocked()
        {
            ProcessLauncherUnlocked?.Invoke();
        }

        protected void OnProcessLauncherLocked()
        {
            ProcessLauncherLocked?.Invoke();
        }

        protected void OnExitRequired()
        {
            ExitRequired?.Invoke();
        }

        /// <summary>
        /// In the desktop context, shell defaults are restored before anything is torn down.
        /// ExitRequired is raised before Dispose so subscribers can still use the agent.
        /// Program.Exit runs last unless suppressed.
        /// </summary>
        protected void ExitApplication()
        {
            if (_agentSettings.RuntimeValues.ShellExecutionContext ==
                ShellExecutionContext.WinLogonContext)
            {
                _shellHelper.RestoreDefaults();
            }

            OnExitRequired();
            Dispose();
            ExitProgramIfNotSuppressed();
        }

        protected void ExitProgramIfNotSuppressed()
        {
            if (SuppressProgramExit)
            {
                return;
            }

            Program.Exit();
        }

        protected void RetrieveCurrentUserSid()
        {
            var sid =
                _agentSettings.RuntimeValues.GetSidFromItemsNamesDictionary(
                    $"{Environment.UserDomainName}\\{Environment.UserName}");
            _agentSettings.RuntimeValues.CurrentUserSid = sid;
        }

        /// <summary>
        /// Any error is logged and construction continues, so IsRdsHost and RdsSessionId keep their
        /// earlier values. The mutex name is then built from that earlier session id.
        /// </summary>
        protected void RetrieveAgentRdsProperties()
        {
            try
            {
                _agentSettings.RuntimeValues.IsRdsHost = SystemHelper.IsRdsHost();
                _agentSettings.RuntimeValues.RdsSessionId = RdsHelper.GetCurrentRdsSessionId();
            }
            catch (Exception exception)
            {
                _logger.AddException(MiscUtils.GetCodePath(), exception.Message);
            }
        }

        /// <summary>
        /// ReleaseMutex 
        /// </summary>
        private void ReleaseMutex()
        {
            try
            {
                _myMutex?.ReleaseMutex();
            }
            catch (Exception)
            {
                //No use pretty exception when releasing mutex.
            }
        }

        /// <summary>
        /// Attached to every self-service form, so memory is trimmed each time one of them closes.
        /// </summary>
        private void FormsClosingListener(object sender, EventArgs args)
        {
            MinimizeUsedMemory();
        }
        #endregion Helpers
    }
}
