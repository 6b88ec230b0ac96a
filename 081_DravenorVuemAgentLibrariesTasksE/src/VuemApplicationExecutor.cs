/*
 * Creates, pins, repairs, removes and launches the Windows shortcut files (.lnk) for one assigned
 * application. A single ShellLink object is filled in stages: target, working directory and
 * arguments, then description, hotkey, window mode and the maintenance override, then the icon. It
 * is then saved once per location by pointing ShortCutFile at the Start Menu, desktop, Quick
 * Launch, favorites or pin-cache path before each Save. The overridden members are the entry
 * points: creation, revert, integrity checks, advanced features and advanced-setting parsing,
 * which fills the flags the other steps read. Each create or delete helper reports failure through
 * a shared ref bool, so one failed location does not stop the remaining ones.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.IconLib;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Icons_Helpers;
using Dravenor.Utilities.Microsoft.Windows.Shell;
using Dravenor.Utilities.Microsoft.Windows.Shell_Helpers;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using Dravenor.Vuem.Agent.Filters.Controllers;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Executor for a single VUEMUserAssignedApplication action. Every shortcut it writes comes
    /// from the one ShellLink held in _shellLink, so properties must be set in the order the
    /// Execute methods use before any Save. Properties set for one location stay in place for every
    /// later save in the same run.
    /// </summary>
    public class VuemApplicationExecutor : VuemTaskExecutor<VUEMUserAssignedApplication>,
        IVuemApplicationExecutor
    {

        #region Class properties

        /// <summary>
        /// True when the RoamingAppData special folder is local for the user. It selects which
        /// folder the pin cache links are written to, and it decides whether the pin methods keep
        /// an extra copy under the user app data cache path.
        /// </summary>
        private readonly bool _isSupportedFolders;
        /// <summary>
        /// The one link object that every Create and Pin method saves. Each method only changes
        /// ShortCutFile before calling Save, so target, icon, hotkey and the other properties set
        /// earlier are written into every location.
        /// </summary>
        private readonly ShellLink _shellLink;
        /// <summary>
        /// Read from the SelfHealingShortcuts advanced option. It stays false when the option is
        /// absent, which disables ProcessSelfHealing.
        /// </summary>
        private bool _selfHealingShortcuts;
        /// <summary>
        /// Read from the FavoritesShortcut advanced option. This single flag controls creating,
        /// healing and removing the favorites link, since the action itself carries no favorites
        /// field.
        /// </summary>
        private bool _favoritesShortcut;
        /// <summary>
        /// Read from the AutoArrangeIcons advanced option. When true, desktop shortcut creation and
        /// reruns both reposition the desktop icon.
        /// </summary>
        private bool _autoArrangeIcons;
        /// <summary>
        /// Desktop icon coordinates. They are parsed only inside the AutoArrangeIcons branch of
        /// PopulateAdvancedSettings and stay 0 otherwise.
        /// </summary>
        private int _iconPositionX;
        private int _iconPositionY;
        /// <summary>
        /// Folder where the link to be pinned to the taskbar is saved before the pin call. The pin
        /// and unpin shell operations are run on the file in this folder.
        /// </summary>
        private readonly string _refAppDataTaskBar;
        private readonly string _refAppDataStartMenu;
        /// <summary>
        /// Always under RuntimeValues.UserAppDataFolder. A second copy of the pinned link goes here
        /// only when _isSupportedFolders is false, and the delete methods clear it in that same
        /// case.
        /// </summary>
        private readonly string _refAlwaysAppDataTaskBar;
        private readonly string _refAlwaysAppDataStartMenu;
        /// <summary>
        /// Used only by RemoveApplicationShortcutsIfNeeded to clear orphaned Start Menu shortcuts
        /// after the per-type removals.
        /// </summary>
        private readonly ObjectsCleanupController _cleanupController;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the executor class
        /// </summary>
        /// <param name="logger">the agent logger instance</param>
        /// <param name="agentSettings">the agent settings instance</param>
        /// <param name="action">the associated action</param>
        /// <param name="previouslyProcessed">true if action has previously been processed</param>
        /// <returns></returns>
        public VuemApplicationExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedApplication action,
            bool previouslyProcessed = false)
            : base(logger, agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.Application;

            _cleanupController = new ObjectsCleanupController(Logger, AgentSettings);

            // Evaluated once per executor. Both cache path pairs below, and every later pin or
            // unpin call, depend on this value.
            _isSupportedFolders =
                Utilities.Microsoft.Windows.Shell.SpecialFoldersHelper.IsUserSpecialFolderLocal(FolderIdentifiers
                    .RoamingAppData);

            _shellLink = new ShellLink();

            // The taskbar and Start Menu caches are built from the same two settings values, so
            // each pair resolves to identical strings. The pin code for both surfaces therefore
            // reads and writes the same cached .lnk file. For example, with RoamingAppData local,
            // all four fields equal UserAppDataFolder + PinnedShortcutsCachesLocation. Otherwise
            // the two _refAppData fields become the LocalAppData special folder +
            // PinnedShortcutsCachesLocation.
            var alwaysCacheTaskBarFolderPath = string.Format("{0}{1}", AgentSettings.RuntimeValues.UserAppDataFolder,
                AgentSettings.AgentValues.PinnedShortcutsCachesLocation);
            _refAlwaysAppDataTaskBar = alwaysCacheTaskBarFolderPath;
            var supportedTaskBarFolderPath = string.Format(@"{0}{1}",
                Utilities.Microsoft.Windows.Shell.SpecialFoldersHelper.GetSpecialFolderPath(
                    FolderIdentifiers.LocalAppData), AgentSettings.AgentValues.PinnedShortcutsCachesLocation);
            // Picks the working cache. If RoamingAppData is local, the user app data path is used
            // directly. If not, the LocalAppData path is used, and the user app data path is kept
            // only as the extra copy target.
            _refAppDataTaskBar = _isSupportedFolders ? alwaysCacheTaskBarFolderPath : supportedTaskBarFolderPath;

            var alwaysCacheStartMenuFolderPath = string.Format(@"{0}{1}", AgentSettings.RuntimeValues.UserAppDataFolder,
                AgentSettings.AgentValues.PinnedShortcutsCachesLocation);
            _refAlwaysAppDataStartMenu = alwaysCacheStartMenuFolderPath;
            var supportedStartMenuFolderPath = string.Format(@"{0}{1}",
                Utilities.Microsoft.Windows.Shell.SpecialFoldersHelper.GetSpecialFolderPath(
                    FolderIdentifiers.LocalAppData), AgentSettings.AgentValues.PinnedShortcutsCachesLocation);
            _refAppDataStartMenu = _isSupportedFolders
                ? alwaysCacheStartMenuFolderPath
                : supportedStartMenuFolderPath;
        }

        #endregion

        #region Main

        /// <summary>
        /// The main method for the application shortcuts executor
        /// </summary>
        /// <returns></returns>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            // Validation runs before any file or link is touched. A rejected action is logged as
            // an exception whatever the debug setting, and the task returns false without creating
            // anything.
            if (!ValidateAppInformations())
            {
                Logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("Error: App couldnt be validated - app name: '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));
                return false;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("App action '{0}' - uuid: '{1}' - EA: '{2}' - info: ", CurrentAction.Name,
                        CurrentAction.IdApplication, CurrentAction.ActionType));

            // Creation is the whole task here. Integrity checks and advanced features are separate
            // overrides.
            return ExecuteCreateApplicationShortcut();
        }

        /// <summary>
        /// The agent executor for application shortcuts
        /// </summary>
        /// <returns></returns>
        protected bool ExecuteCreateApplicationShortcut()
        {
            // Starts true and is only cleared by the ref helpers. A failed save or delete in one
            // location still lets the others be attempted, and the method reports false at the
            // end.
            var ret = true;

            // AppType is an int compared against enum casts. Every value other than URL and
            // WinStore, including values outside the enum, lands in the first branch through
            // default.
            switch (CurrentAction.AppType)
            {
                case (int)VuemApplicationType.NativeWindowsApplication:
                case (int)VuemApplicationType.RecieverApplication:
                case (int)VuemApplicationType.LocalVirtualMachineApplication:
                case (int)VuemApplicationType.RemoteVirtualMachineApplication:
                default:

                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format("Processing native or receiver application '{0}' - uuid: '{1}'.",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    // Only native Windows applications use their own target. Every other type
                    // reaching this branch (receiver, virtual machine or unknown) is routed
                    // through PELauncher by the receiver method.
                    if (CurrentAction.AppType == (int)VuemApplicationType.NativeWindowsApplication)
                    {
                        if (!ProcessApplicationTargetProperties())
                            return false;
                    }
                    else
                    {
                        if (!ProcessReceiverApplicationTargetProperties())
                            return false;
                    }

                    // Must run after the target step. The maintenance override inside it replaces
                    // the target and clears the arguments just set, so swapping the order would
                    // save the real target for an application in maintenance.
                    ProcessGlobalShortcutSettings();

                    // The icon is set before any Save so that every link written below carries it.
                    // With no IconLocation, no icon path is set on the link at all, not even the
                    // generated one.
                    if (IsValueNotNull(CurrentAction.IconLocation))
                        ProcessShortcutIcon(ref ret);

                    if (CurrentAction.isStartMenu.IntToBool())
                        CreateStartMenuShortcut(ref ret);

                    // Pinning needs an existing target. Maintenance is the exception, because the
                    // link then points to the maintenance app. The target is probed again before
                    // the taskbar pin, so a target appearing or vanishing between the two checks
                    // can give different outcomes.
                    if (DoAppShortcutTargetExists() || CurrentAction.State == (int)VuemState.Maintenance)
                        DoPinToStartMenu(ref ret);
                    else if (CurrentAction.isPinToStartMenu.IntToBool() && AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format("App '{0}' - uuid: '{1}' target doesn't exist - skipping Pin to StartMenu",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    if (CurrentAction.isDesktop.IntToBool())
                        CreateDesktopShortcut(ref ret);

                    if (CurrentAction.isQuickLaunch.IntToBool())
                        CreateQuickLaunchShortcut(ref ret);

                    if (DoAppShortcutTargetExists() || CurrentAction.State == (int)VuemState.Maintenance)
                        DoPinToTaskBar(ref ret);
                    else if (CurrentAction.isPinToTaskBar.IntToBool() && AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format("App '{0}' - uuid: '{1}' target doesn't exist - skipping Pin to TaskBar",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    // Favorites is driven by the advanced option rather than by a field on the
                    // action.
                    if (_favoritesShortcut)
                        CreateFavoritesShortcut(ref ret);

                    break;

                // URL and Windows Store apps get no pin step here. The pin methods also return
                // early for these two types when reached another way.
                case (int)VuemApplicationType.URL:
                case (int)VuemApplicationType.WinStore:

                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format("Processing url or Windows Store application '{0}' - uuid: '{1}'.",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    // URL targets have no working directory or arguments, so only the expanded
                    // target is set on the link.
                    if (!ProcessUrlTargetProperties())
                        return false;

                    ProcessGlobalShortcutSettings();

                    if (IsValueNotNull(CurrentAction.IconLocation))
                        ProcessShortcutIcon(ref ret);

                    if (CurrentAction.isStartMenu.IntToBool())
                        CreateStartMenuShortcut(ref ret);

                    if (CurrentAction.isDesktop.IntToBool())
                        CreateDesktopShortcut(ref ret);

                    if (CurrentAction.isQuickLaunch.IntToBool())
                        CreateQuickLaunchShortcut(ref ret);

                    if (_favoritesShortcut)
                        CreateFavoritesShortcut(ref ret);

                    break;
            }

            return ret;
        }

        /// <summary>
        /// The agent revert executor for application shortcuts
        /// </summary>
        /// <returns></returns>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            // Logged whatever the debug setting, unlike most events in this class. Every revert
            // leaves a trace.
            Logger.AddEvent(MiscUtils.GetCodePath(),
                string.Format("Deleting application shortcut '{0}' - uuid: '{1}'.", CurrentAction.Name,
                    CurrentAction.IdApplication));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("App action '{0}' - uuid: '{1}' - EA: '{2}' - info: ", CurrentAction.Name,
                        CurrentAction.IdApplication, CurrentAction.ActionType));

            // Revert removes only what the current flags describe. A location created under
            // different flags earlier is left untouched.
            return RemoveExistingShortcutsIfAny();
        }

        /// <summary>
        /// The agent revert executor for application shortcuts
        /// </summary>
        /// <returns></returns>
        protected bool RemoveExistingShortcutsIfAny()
        {
            // Start Menu, desktop and Quick Launch removals are gated by the flags here. The two
            // pinned removals are called unconditionally because each checks its own isPinTo flag,
            // app type and OS version.
            var ret = true;

            if (CurrentAction.isStartMenu.IntToBool())
                RemoveStartMenuShortcut(ref ret);

            // The Start Menu unpin runs before the taskbar unpin on purpose. Both use the same
            // cached link, and the Start Menu step keeps that file when a taskbar pin is set so
            // the taskbar step can still unpin through it and then delete it.
            RemovePinnedToStartMenuShortcut(ref ret);

            if (CurrentAction.isDesktop.IntToBool())
                RemoveDesktopShortcut(ref ret);

            if (CurrentAction.isQuickLaunch.IntToBool())
                RemoveQuickLaunchShortcut(ref ret);

            RemovePinnedToTaskBarShortcut(ref ret);

            if (_favoritesShortcut)
                RemoveFavoritesShortcut(ref ret);

            // Drops the generated icon of the current revision. A link that still existed would
            // otherwise point at a file that is gone, but every link was removed just above.
            RemoveCachedObjectIcons(ref ret);

            // A full Explorer refresh is requested even when some deletions failed, so whatever
            // did change becomes visible.
            RefreshRequired = true;
            RefreshType = RefreshType.AllExplorer;

            return ret;
        }

        #endregion

        #region Integrity Checks Methods

        protected override bool ProcessIntegrityChecks()
        {
            // With CheckAppShortcutExistence off, the check always passes. With it on, a missing
            // target fails the task and may also revert existing shortcuts (see
            // ProcessShortcutExistenceTest).
            if (AgentSettings.ExtraFeatures.CheckAppShortcutExistence && !ProcessShortcutExistenceTest())
                return false;

            return true;
        }

        #endregion

        #region Advanced feature

        protected override void ProcessAdvancedFeatures()
        {
            // Desktop repositioning here applies only to reruns of an already processed action
            // when enforced processing is off. The first creation positions the icon inside
            // CreateDesktopShortcut instead.
            if (CurrentAction.isDesktop.IntToBool() && _autoArrangeIcons && PreviouslyProcessed &&
                !AgentSettings.EnforceExecution.EnforceProcessVuemApps)
                ProcessIconLocation();

            // Self-healing has the same gate, so it never runs on a first pass or when every app
            // is being reprocessed anyway.
            if (_selfHealingShortcuts && PreviouslyProcessed && !AgentSettings.EnforceExecution.EnforceProcessVuemApps)
                ProcessSelfHealing();
        }

        protected override void PopulateAdvancedSettings()
        {
            // Each option value goes through int.Parse, so a non-integer value throws. An absent
            // option leaves its field at the default (false or 0), and IntToBool turns the parsed
            // integer into the flag.
            if (AdvancedSettings.Any(v => v.Name == @"SelfHealingShortcuts"))
                _selfHealingShortcuts =
                    ((int.Parse(AdvancedSettings.Find(v => v.Name == @"SelfHealingShortcuts").Value)).IntToBool());

            if (AdvancedSettings.Any(v => v.Name == "AutoArrangeIcons"))
            {
                _autoArrangeIcons =
                    ((int.Parse(AdvancedSettings.Find(v => v.Name == "AutoArrangeIcons").Value)).IntToBool());
                // Requires IconPositionX and IconPositionY whenever AutoArrangeIcons is present.
                // Find returns null for a missing name, and reading Value from it throws.
                _iconPositionX = int.Parse(AdvancedSettings.Find(v => v.Name == "IconPositionX").Value);
                _iconPositionY = int.Parse(AdvancedSettings.Find(v => v.Name == "IconPositionY").Value);
            }

            if (AdvancedSettings.Any(v => v.Name == "FavoritesShortcut"))
                _favoritesShortcut =
                    ((int.Parse(AdvancedSettings.Find(v => v.Name == "FavoritesShortcut").Value)).IntToBool());
        }

        #endregion

        #region Methods

        protected bool ValidateAppInformations()
        {
            // DisplayName becomes the file name in every location, so it is checked for every app
            // type. A failure returns false before the type-specific checks.
            if (!CurrentAction.DisplayName.IsFileNameSafe())
                return false;

            // Compared to exactly 1 here, while the creation path uses IntToBool. The Start Menu
            // subpath is validated only when that equality holds.
            if (CurrentAction.isStartMenu == 1 && !CurrentAction.StartMenuTarget.IsPartialPathNameSafe())
                return false;

            // For native apps, environment variables are expanded only when
            // AppShortcutExpandEnvironmentVariables is on, and dynamic tokens are always replaced.
            // The validated strings match what GetShellLnkTarget and GetShellLnkWorkingDirectory
            // later put on the link.
            if (CurrentAction.AppType == (int)VuemApplicationType.NativeWindowsApplication)
            {
                var target = CurrentAction.TargetPath;

                if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                    target = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);

                target = DynamicTokensController.ReplaceDynamicTokens(target);

                if (!target.IsProcessNameSafe())
                    return false;

                var workingDirectory = CurrentAction.WorkingDirectory;

                if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                    workingDirectory = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.WorkingDirectory);

                workingDirectory = DynamicTokensController.ReplaceDynamicTokens(workingDirectory);

                if (!workingDirectory.IsFullPathNameSafe())
                    return false;
            }

            // Windows Store apps use the same expansion rule as native apps, but the target must
            // pass the store URL check instead of the process name check.
            if (CurrentAction.AppType == (int)VuemApplicationType.WinStore)
            {
                var target = CurrentAction.TargetPath;

                if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                    target = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);

                target = DynamicTokensController.ReplaceDynamicTokens(target);

                if (!target.IsStoreURLSafe())
                    return false;

                var workingDirectory = CurrentAction.WorkingDirectory;

                if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                    workingDirectory = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.WorkingDirectory);

                workingDirectory = DynamicTokensController.ReplaceDynamicTokens(workingDirectory);

                if (!workingDirectory.IsFullPathNameSafe())
                    return false;
            }

            // URL targets are always expanded, whatever the setting, and must pass both the name
            // check and the absolute URL check. A relative string such as "intranet/home" would
            // fail the second one.
            if (CurrentAction.AppType == (int)VuemApplicationType.URL)
            {
                var url = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
                url = DynamicTokensController.ReplaceDynamicTokens(url);

                if (!url.IsUrlNameSafe())
                    return false;

                if (!url.IsValidAbsoluteUrl())
                    return false;
            }

            // Receiver targets are always expanded, and only the target is checked. Their working
            // directory is never used, because the link runs from the components path.
            if (CurrentAction.AppType == (int)VuemApplicationType.RecieverApplication)
            {
                var target = CurrentAction.TargetPath;
                target = DynamicTokensController.ExpandEnvironmentVariables(target);
                target = DynamicTokensController.ReplaceDynamicTokens(target);

                if (!target.IsProcessNameSafe())
                    return false;
            }

            // Types with no block above, such as the virtual machine types, pass after only the
            // DisplayName and Start Menu checks.
            return true;
        }

        protected void ProcessShortcutIcon(ref bool ret)
        {
            // The existence test always uses the fully expanded path. With expansion turned off,
            // the link then receives the unexpanded string even though the file was found under
            // its expanded form.
            var iconPath = CurrentAction.IconLocation;
            iconPath = DynamicTokensController.ExpandEnvironmentVariables(iconPath);
            iconPath = DynamicTokensController.ReplaceDynamicTokens(iconPath);

            if (File.Exists(iconPath))
            {
                iconPath = CurrentAction.IconLocation;

                if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                    iconPath = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.IconLocation);

                iconPath = DynamicTokensController.ReplaceDynamicTokens(iconPath);

                _shellLink.IconPath = iconPath;
                // The cast assumes IconIndex fits an int. The index selects the icon inside a
                // multi-icon file such as an executable.
                _shellLink.IconIndex = (int)CurrentAction.IconIndex;

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("Application '{0}' - uuid: '{1}' - icon path: '{2}'", CurrentAction.Name,
                            CurrentAction.IdApplication, iconPath));

                // In maintenance the icon just set is replaced by a generated icon overlaid with
                // the absent marker, even though the real icon file exists.
                if (CurrentAction.State == (int)VuemState.Maintenance)
                    ProcessAbsentOrMaintenanceApp(ref ret);
            }
            else
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("Application '{0}' - uuid: '{1}' - No icon data - creating single icon.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                // With no icon file on disk, the icon is rebuilt from the base64 IconStream
                // carried by the action, in any state.
                ProcessAbsentOrMaintenanceApp(ref ret);
            }
        }

        protected bool ProcessUrlTargetProperties()
        {
            // An empty target means no link can be built. The caller then returns false before any
            // shortcut is created.
            if (!IsValueNotNull(CurrentAction.TargetPath))
                return false;

            try
            {
                // Expansion failures are caught below and turn into a false result rather than an
                // exception leaving the executor.
                _shellLink.Target = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
                _shellLink.Target = DynamicTokensController.ReplaceDynamicTokens(_shellLink.Target);
            }
            catch (Exception ex)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), ex.Message);

                return false;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Application '{0}' - uuid: '{1}' - target path: {2}", CurrentAction.Name,
                        CurrentAction.IdApplication, _shellLink.Target));

            return true;
        }

        protected void ProcessGlobalShortcutSettings()
        {
            // Order inside is fixed, but only the last step interacts with earlier ones. It
            // overrides the target and arguments.
            ProcessDescription();

            ProcessHotkey();

            ProcessDisplayMode();

            ProcessMaintenanceModeGlobalProperties();
        }

        protected void ProcessDescription()
        {
            // With an empty description the property is left at whatever the fresh ShellLink
            // holds.
            if (!IsValueNotNull(CurrentAction.Description))
                return;

            _shellLink.Description = CurrentAction.Description;
        }

        protected void ProcessDisplayMode()
        {
            _shellLink.DisplayMode = GetDisplayModeFromString(CurrentAction.WindowStyle);
        }

        protected void ProcessHotkey()
        {
            Keys key;

            // Enum.TryParse accepts a Keys member name such as "F5" or a numeric string. Null,
            // empty or unknown text leaves HotKey unchanged. The comparison is case-sensitive.
            if (Enum.TryParse(CurrentAction.Hotkey, out key))
                _shellLink.HotKey = key;
        }

        protected bool ProcessReceiverApplicationTargetProperties()
        {
            // Unlike the native path, an empty string is the only case rejected. Exceptions below
            // also return false.
            if (string.IsNullOrEmpty((CurrentAction.TargetPath)))
                return false;

            try
            {
                // Receiver links launch PELauncher.exe from the components path rather than the
                // app itself. The real target and parameters travel as launcher arguments.
                var pelaunchDirectory = AgentSettings.RuntimeValues.ComponentsPath;

                if (IsValueNotNull(CurrentAction.Parameters))
                {
                    // Example: Parameters "x", TargetPath "app" and ComponentsPath "C:\Comp\"
                    // produce -args "x" -path "app" -ca "C:\Comp\" with a trailing space. Without
                    // parameters no arguments are set, so the launcher gets no -path. This line is
                    // logged in every mode.
                    _shellLink.Arguments = "-args \"" + CurrentAction.Parameters + "\" -path \"" + CurrentAction.TargetPath + "\" -ca \"" + pelaunchDirectory + "\" ";
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("shell lnk arguments: '{0}'", _shellLink.Arguments));
                }

                // With an empty ComponentsPath, neither the working directory nor the target is
                // set, yet the method still returns true.
                if (!string.IsNullOrEmpty(pelaunchDirectory))
                {
                    _shellLink.WorkingDirectory = pelaunchDirectory;
                    _shellLink.Target = Path.Combine(pelaunchDirectory, "PELauncher.exe");
                }
            }
            catch (Exception ex)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), ex.Message);

                return false;
            }

            return true;
        }

        protected bool ProcessApplicationTargetProperties()
        {
            if (!IsValueNotNull(CurrentAction.TargetPath))
                return false;

            try
            {
                // Any exception from token expansion is caught below and reported as false, so no
                // shortcut is created.
                _shellLink.Target = GetShellLnkTarget();

                // Working directory and arguments are optional. When empty they stay unset on the
                // link.
                if (IsValueNotNull(CurrentAction.WorkingDirectory))
                    _shellLink.WorkingDirectory = GetShellLnkWorkingDirectory();

                if (IsValueNotNull(CurrentAction.Parameters))
                    _shellLink.Arguments = GetShellLnkArguments();
            }
            catch (Exception ex)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), ex.Message);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Treats empty the same as null, so an empty field skips the step it guards.
        /// </summary>
        protected bool IsValueNotNull(string val)
        {
            return !string.IsNullOrEmpty(val);
        }

        /// <summary>
        /// Expansion of environment variables depends on the setting, and token replacement always
        /// runs. ValidateAppInformations checks the same combination.
        /// </summary>
        protected string GetShellLnkTarget()
        {
            var target = CurrentAction.TargetPath;

            if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                target = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);

            return DynamicTokensController.ReplaceDynamicTokens(target);
        }

        protected void ProcessMaintenanceModeGlobalProperties()
        {
            // Only maintenance changes anything. Otherwise the target set by the type-specific
            // step stays.
            if (CurrentAction.State != (int)VuemState.Maintenance)
                return;

            // Built by plain concatenation, so ComponentsPath must end with a separator. Arguments
            // are cleared, while the working directory, hotkey and icon set earlier stay on the
            // link.
            _shellLink.Target = string.Format("{0}{1}", AgentSettings.RuntimeValues.ComponentsPath,
                "VUEMMaintenanceApp.exe");
            _shellLink.Arguments = string.Empty;
        }

        protected string GetShellLnkWorkingDirectory()
        {
            var workingDirectory = CurrentAction.WorkingDirectory;

            if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                workingDirectory = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.WorkingDirectory);

            return DynamicTokensController.ReplaceDynamicTokens(workingDirectory);
        }

        /// <summary>
        /// Same rule as the target: environment expansion only with the setting on, token
        /// replacement always.
        /// </summary>
        protected string GetShellLnkArguments()
        {
            var arguments = CurrentAction.Parameters;

            if (AgentSettings.ExtraFeatures.AppShortcutExpandEnvironmentVariables)
                arguments = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.Parameters);

            return DynamicTokensController.ReplaceDynamicTokens(arguments);
        }

        protected void DeleteExistingQuickLaunchShortcut(ref bool ret)
        {
            // Location paths are joined by plain concatenation, so each folder value from
            // RuntimeValues must end with a separator. For example, a Quick Launch folder
            // "...\Quick Launch\" and DisplayName "Editor" give "...\Quick Launch\Editor.lnk".
            var finalFname = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserQuickLaunchFolder,
                CurrentAction.DisplayName);

            // The hotkey on the existing link is cleared and saved before the file is removed.
            DisableHotkeyIfAny(finalFname);

            RemoveFile(ref ret, finalFname);
        }

        protected void DeleteExistingStartMenuShortcut(ref bool ret, string rootStartMenuTarget, string subdirsFromRoot)
        {
            // Root, subfolders and display name are concatenated as produced by
            // ComputeStartMenuTarget. This must match the string CreateStartMenuShortcut uses, or
            // the old link is not found.
            var finalFname = string.Format(@"{0}{1}{2}.lnk", rootStartMenuTarget, subdirsFromRoot,
                CurrentAction.DisplayName);

            DisableHotkeyIfAny(finalFname);

            RemoveFile(ref ret, finalFname);
        }

        protected void CreateQuickLaunchShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Processing quick launch shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            // The old link is deleted first, and its hotkey cleared, so Save writes a fresh file.
            DeleteExistingQuickLaunchShortcut(ref ret);

            _shellLink.ShortCutFile = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserQuickLaunchFolder,
                CurrentAction.DisplayName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Applying properties of quick launch shortcut for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            SaveShortcut(ref ret);

            // Quick Launch gets an explicit change notification after saving, which the other
            // locations do not.
            User32Helper.Notify_QuickLaunchChange();
        }

        /// <summary>
        /// Save failures clear ret and are logged only in debug mode. The caller continues with the
        /// next location either way.
        /// </summary>
        protected void SaveShortcut(ref bool ret)
        {
            try
            {
                _shellLink.Save();

                // The logged text shows the shared link's state at save time. The same values go
                // into every location saved in this run.
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Shortcut saved: wdir=[" + _shellLink.WorkingDirectory + "] - target=[" + _shellLink.Target +
                        "] - args=[" + _shellLink.Arguments);
            }
            catch (Exception ex)
            {
                ret = false;

                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected void CreateDesktopShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Processing desktop shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            // The existing desktop link is removed first, so a renamed target or icon is not mixed
            // with stale data.
            DeleteExistingDesktopShortcut(ref ret);

            _shellLink.ShortCutFile = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserDesktopFolder,
                CurrentAction.DisplayName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Applying properties of desktop shortcut for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            SaveShortcut(ref ret);

            // With auto-arrange on, the new icon is placed right after creation. firstRun selects
            // the looping position call.
            if (!_autoArrangeIcons)
                return;

            ProcessIconLocation(true);

        }

        protected void CreateFavoritesShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Processing favorites shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            DeleteExistingFavoritesShortcut(ref ret);

            // Same pattern as desktop: delete, point the shared link at the favorites folder,
            // save.
            _shellLink.ShortCutFile = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserFavoritesFolder,
                CurrentAction.DisplayName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Applying properties of favorites shortcut for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            SaveShortcut(ref ret);
        }

        /// <summary>
        /// The same path format is used for creation, healing and removal of the desktop link.
        /// </summary>
        protected void DeleteExistingDesktopShortcut(ref bool ret)
        {
            var finalFname = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserDesktopFolder,
                CurrentAction.DisplayName);

            DisableHotkeyIfAny(finalFname);

            RemoveFile(ref ret, finalFname);
        }

        protected void DeleteExistingFavoritesShortcut(ref bool ret)
        {
            var finalFname = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserFavoritesFolder,
                CurrentAction.DisplayName);

            DisableHotkeyIfAny(finalFname);

            RemoveFile(ref ret, finalFname);
        }

        protected void CreateStartMenuShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Processing start menu shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Computing start menu shortcut target for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            string[] startMenuPath;
            string rootStartMenuTarget;
            string subdirsFromRoot;

            // Splits StartMenuTarget into a root folder and a subfolder chain. The same
            // computation is repeated in healing and removal, so all three agree on the file path.
            ComputeStartMenuTarget(out startMenuPath, out rootStartMenuTarget, out subdirsFromRoot);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Root start menu target for app '{0}' - uuid: '{1}' - target: '{2}'.",
                        CurrentAction.Name, CurrentAction.IdApplication, rootStartMenuTarget));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Subdirs from root start menu for app '{0}' - uuid: '{1}' - target: '{2}'.",
                        CurrentAction.Name, CurrentAction.IdApplication, subdirsFromRoot));

            // Folders are created only when there is a subpath. A target directly under the root
            // needs none.
            if (!String.IsNullOrEmpty(subdirsFromRoot))
                CreateStartMenuTree(rootStartMenuTarget, subdirsFromRoot);

            // Deletion uses the computed path, so a changed StartMenuTarget leaves the link at the
            // old path in place.
            DeleteExistingStartMenuShortcut(ref ret, rootStartMenuTarget, subdirsFromRoot);

            _shellLink.ShortCutFile = string.Format(@"{0}{1}{2}.lnk", rootStartMenuTarget, subdirsFromRoot,
                CurrentAction.DisplayName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Applying properties of start menu shortcut for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            SaveShortcut(ref ret);
        }

        protected void CreateStartMenuTree(string rootStartMenuTarget, string subdirsFromRoot)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Processing start menu folder tree for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            // DirectoryInfo.CreateSubdirectory creates every missing intermediate folder and does
            // nothing for ones that already exist.
            var folderTree = new DirectoryInfo(rootStartMenuTarget);
            folderTree.CreateSubdirectory(subdirsFromRoot);
        }

        protected void ComputeStartMenuTarget(out string[] startMenuPath, out string rootStartMenuTarget,
            out string subdirsFromRoot)
        {
            // The first segment is never used. Example: "Start Menu\Programs\Office\Tools" splits
            // into four parts; "programs" at index 1 selects UserStartMenuProgramsFolder and
            // subdirs becomes "Office\Tools\", then "Office\Tools". A single segment such as
            // "Start Menu" gives the Start Menu root with no subpath.
            startMenuPath = CurrentAction.StartMenuTarget.Split('\\');
            subdirsFromRoot = string.Empty;

            if (startMenuPath.Length > 1)
            {
                // Compared case-insensitively by lowering both sides, so "PROGRAMS" and "programs"
                // also select the Programs folder.
                if (startMenuPath[1].ToLower() == "Programs".ToLower())
                {
                    rootStartMenuTarget = AgentSettings.RuntimeValues.UserStartMenuProgramsFolder;

                    if (startMenuPath.Length > 2)
                    {
                        for (var i = 2; i < startMenuPath.Length; i++)
                        {
                            subdirsFromRoot = string.Concat(subdirsFromRoot, startMenuPath[i], "\\");
                        }
                    }
                }
                else
                {
                    // Any other second segment means the chain starts at the Start Menu root and
                    // includes that segment. For example, "Start Menu\Tools" gives root
                    // UserStartMenuFolder and subdirs "Tools".
                    rootStartMenuTarget = AgentSettings.RuntimeValues.UserStartMenuFolder;

                    if (startMenuPath.Length > 1)
                    {
                        for (var i = 1; i < startMenuPath.Length; i++)
                        {
                            subdirsFromRoot = string.Concat(subdirsFromRoot, startMenuPath[i], "\\");
                        }
                    }
                }
            }
            else
            {
                // No backslash in StartMenuTarget: the link goes straight into the Start Menu
                // root.
                rootStartMenuTarget = AgentSettings.RuntimeValues.UserStartMenuFolder;
            }

            if (string.IsNullOrEmpty(subdirsFromRoot))
                return;

            // Drops the trailing backslash added by the loops.
            if (MiscUtils.Right(subdirsFromRoot, 1) == "\\")
                subdirsFromRoot = MiscUtils.Left(subdirsFromRoot, subdirsFromRoot.Length - 1);
        }

        /// <summary>
        /// Launches the app once when isAutoStart is set. It returns false only when starting the
        /// process throws.
        /// </summary>
        protected bool ProcessVuemAppAutoLaunch()
        {
            var ret = true;

            if (CurrentAction.isAutoStart.IntToBool())
            {
                // Maintenance apps are not launched. This is a warning, not a failure, so the
                // result stays true.
                if (CurrentAction.State == (int)VuemState.Maintenance)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        string.Format(
                            "Application '{0}' - uuid: '{1}' - In Maintenance mode - App icon is not present, skipping launch.",
                            CurrentAction.Name, CurrentAction.IdApplication));
                    return true;
                }

                try
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format("Endorsing autostart level of application shortcut for '{0}' - uuid: '{1}'.",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    // A missing target for a file-based type is only warned about. The launch is
                    // still attempted and may throw below.
                    if ((CurrentAction.AppType != (int)VuemApplicationType.URL) && (CurrentAction.AppType != (int)VuemApplicationType.WinStore)
                        && !DoAppShortcutTargetExists())
                        Logger.AddWarning(MiscUtils.GetCodePath(),
                            string.Format(
                                "Application '{0}' - uuid: '{1}' - Target not present, launch could possibly fail...", CurrentAction.Name, CurrentAction.IdApplication));

                    using (var launchApp = new Process())
                    {
                        if (CurrentAction.AppType != (int)VuemApplicationType.RecieverApplication)
                        {
                            // Here environment variables are always expanded, unlike link
                            // creation, which depends on the setting.
                            launchApp.StartInfo.FileName = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
                            launchApp.StartInfo.FileName = DynamicTokensController.ReplaceDynamicTokens(launchApp.StartInfo.FileName);

                            if (!String.IsNullOrEmpty(CurrentAction.Parameters))
                            {
                                launchApp.StartInfo.Arguments = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.Parameters);
                                launchApp.StartInfo.Arguments = DynamicTokensController.ReplaceDynamicTokens(launchApp.StartInfo.Arguments);
                            }

                            launchApp.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            launchApp.StartInfo.CreateNoWindow = false;
                            // UseShellExecute lets the shell resolve the file name, so a file or
                            // URL target can be opened, not only executables.
                            launchApp.StartInfo.UseShellExecute = true;
                        }
                        else
                        {
                            // Receiver apps launch through PELauncher with the same argument
                            // layout as their shortcuts, in a hidden window.
                            var pelaunchDirectory = AgentSettings.RuntimeValues.ComponentsPath;

                            // With no components path the FileName stays empty. Process.Start then
                            // throws, which is caught below and turns the result false.
                            if (!string.IsNullOrEmpty(pelaunchDirectory))
                                launchApp.StartInfo.FileName = Path.Combine(pelaunchDirectory, "PELauncher.exe");

                            if (IsValueNotNull(CurrentAction.Parameters))
                            {
                                launchApp.StartInfo.Arguments = "-args \"" + CurrentAction.Parameters + "\" -path \"" + CurrentAction.TargetPath + "\" -ca \"" + pelaunchDirectory + "\" ";
                            }

                            launchApp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        }

                        // Close releases the process handle without waiting for or ending the
                        // launched app.
                        launchApp.Start();
                        launchApp.Close();
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    ret = false;
                }
            }
            else
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("Application '{0}' - uuid: '{1}' - No autostart flag.", CurrentAction.Name,
                            CurrentAction.IdApplication));
            }

            return ret;
        }

        protected void ProcessSelfHealing()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Processing self healing test for application '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // Builds a reduced action in which only the locations found missing are enabled. A new
            // executor then runs it, so existing shortcuts are not rewritten.
            var needsReprocess = false;

            var healingApp = CurrentAction;

            // Every location flag, including autostart, is cleared first. The checks below turn
            // back on only the locations whose .lnk is absent, and autostart stays off so healing
            // never launches the app.
            healingApp.isAutoStart = 0;
            healingApp.isDesktop = 0;
            healingApp.isStartMenu = 0;
            healingApp.isQuickLaunch = 0;
            healingApp.isPinToStartMenu = 0;
            healingApp.isPinToTaskBar = 0;
            var favoritesShortcutHealingRequired = false;

            // Each location check uses the same path format as creation. A link renamed by hand
            // therefore counts as missing and is recreated under DisplayName.
            if (CurrentAction.isDesktop.IntToBool() &&
                !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserDesktopFolder,
                    CurrentAction.DisplayName)))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format(
                            "Application '{0}' - uuid: '{1}' - Desktop shortcut needs healing: enforcing execution.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                needsReprocess = true;
                healingApp.isDesktop = 1;
            }

            if (CurrentAction.isStartMenu.IntToBool())
            {
                string rootStartMenuTarget;
                string subdirsFromRoot;

                string[] startMenuPath;

                // Recomputes the Start Menu path from StartMenuTarget in the same way creation
                // does.
                ComputeStartMenuTarget(out startMenuPath, out rootStartMenuTarget, out subdirsFromRoot);

                if (!File.Exists(string.Format(@"{0}{1}{2}.lnk", rootStartMenuTarget, subdirsFromRoot,
                    CurrentAction.DisplayName)))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(
                                "Application '{0}' - uuid: '{1}' - Start Menu shortcut needs healing: enforcing execution.",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    needsReprocess = true;
                    healingApp.isStartMenu = 1;
                }
            }

            if (CurrentAction.isQuickLaunch.IntToBool() &&
                !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserQuickLaunchFolder,
                    CurrentAction.DisplayName)))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format(
                            "Application '{0}' - uuid: '{1}' - Quick Launch shortcut needs healing: enforcing execution.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                needsReprocess = true;
                healingApp.isQuickLaunch = 1;
            }

            if (_favoritesShortcut &&
                !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserFavoritesFolder,
                    CurrentAction.DisplayName)))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format(
                            "Application '{0}' - uuid: '{1}' - Favorites shortcut needs healing: enforcing execution.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                needsReprocess = true;
                favoritesShortcutHealingRequired = true;
            }

            // Pins exist only on Windows 7 and later, so their links are checked only there. Their
            // presence is judged by the copies placed in the pinned icons folders.
            if (VersionInfo.IsWindows7OrGreater())
            {
                if (CurrentAction.isPinToStartMenu.IntToBool() &&
                    !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder,
                        CurrentAction.DisplayName)))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(
                                "Application '{0}' - uuid: '{1}' - Pin to Start Menu shortcut needs healing: enforcing execution.",
                                CurrentAction.Name, CurrentAction.IdApplication));


                    needsReprocess = true;
                    healingApp.isPinToStartMenu = 1;
                }

                if (CurrentAction.isPinToTaskBar.IntToBool() &&
                    !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder,
                        CurrentAction.DisplayName)))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(
                                "Application '{0}' - uuid: '{1}' - Pin to Task Bar shortcut needs healing: enforcing execution.",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    needsReprocess = true;
                    healingApp.isPinToTaskBar = 1;
                }
            }

            // With nothing missing, no executor is created and nothing is written.
            if (!needsReprocess)
                return;

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format(
                        "Processing self healing test for application '{0}' - uuid: '{1}' - Applying healed action...",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // Favorites has no field on the action, so the need to heal it is carried through the
            // advanced settings serialized into the healing action.
            ProcessHealingApplicationAdvancedSettings(healingApp, favoritesShortcutHealingRequired);

            // The healing executor is built with previouslyProcessed left at false. Repositioning
            // and self-healing in ProcessAdvancedFeatures require PreviouslyProcessed, so they are
            // skipped in that run.
            IVuemTaskExecutor healAppProcessor = new VuemApplicationExecutor(Logger, AgentSettings, healingApp);

            if (!healAppProcessor.ExecuteVuemTask())
                Logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("Application '{0}' - uuid: '{1}' - Error when applying healed action.",
                        CurrentAction.Name, CurrentAction.IdApplication));
        }

        protected void ProcessHealingApplicationAdvancedSettings(VUEMUserAssignedApplication healingApp,
            bool favoritesShortcutHealingRequired)
        {
            // When no FavoritesShortcut option exists, Reserved01 is left as it is. All returns
            // true on an empty list as well.
            if (AdvancedSettings.All(aso => aso.Name != "FavoritesShortcut"))
                return;

            var healingAppAdvancedSettings =
                AdvancedSettings.Where(aso => aso.Name != "FavoritesShortcut").ToList();
            // The existing FavoritesShortcut option is replaced by one holding "1" or "0". For
            // example, a missing favorites link gives "1", and an existing one gives "0" so it is
            // not recreated.
            var favoritesAppAdvancedSetting = new VUEMActionAdvancedOption
            {
                Name = @"FavoritesShortcut",
                Value =
                    favoritesShortcutHealingRequired.BoolToInt().ToString(CultureInfo.InvariantCulture)
            };

            healingAppAdvancedSettings.Add(favoritesAppAdvancedSetting);

            // The rebuilt list, with every other option kept, is stored as XML in the healing
            // action's Reserved01.
            healingApp.Reserved01 =
                XmlSerialization.SerializeObject(healingAppAdvancedSettings);
        }

        protected void ProcessIconLocation(bool firstRun = false)
        {
            // Skipped entirely under Remote Desktop Services. Nothing is changed and no error is
            // raised.
            if (AgentSettings.RuntimeValues.ShellExecutionContext == ShellExecutionContext.RemoteDesktopServices)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        string.Format("Easy vista app '{0}' - uuid: '{1}' not supported under RDS.", CurrentAction.Name,
                            CurrentAction.IdApplication));

                return;
            }

            // Works only on the desktop link named after DisplayName. Without it, positioning is
            // abandoned with a debug warning.
            var fname = string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserDesktopFolder,
                CurrentAction.DisplayName);

            if (File.Exists(fname))
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("Easy Vista app '{0}' - uuid: '{1}' - Setting Icons auto-arrange.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                // Auto-arrange and snap-to-grid are both switched off before the position is set.
                // Failures are logged, and the method still goes on to the position call.
                if (!IconsHelper.SetDesktopAutoArrange(false,
                    AgentSettings.AgentLogs.AgentDebugMode ? Logger : null))
                    Logger.AddException(MiscUtils.GetCodePath(),
                        string.Format("Easy Vista app '{0}' - uuid: '{1}' - Error when setting Icons auto-arrange",
                            CurrentAction.Name, CurrentAction.IdApplication));

                if (!IconsHelper.SetDesktopSnapToGrid(false,
                    AgentSettings.AgentLogs.AgentDebugMode ? Logger : null))
                    Logger.AddException(MiscUtils.GetCodePath(),
                        string.Format("Easy Vista app '{0}' - uuid: '{1}' - Error when setting Icons snap to grid",
                            CurrentAction.Name, CurrentAction.IdApplication));

                // Reruns make a single attempt. A link just created in this run uses
                // SetDesktopIconPositionLoop instead.
                if (!firstRun)
                {
                    if (!IconsHelper.SetDesktopIconPosition(CurrentAction.DisplayName, _iconPositionX, _iconPositionY,
                        AgentSettings.AgentLogs.AgentDebugMode ? Logger : null))
                    {
                        Logger.AddException(MiscUtils.GetCodePath(),
                            string.Format("Easy Vista app '{0}' - uuid: '{1}' - Error when setting Icons position",
                                CurrentAction.Name, CurrentAction.IdApplication));

                        return;
                    }
                }
                else
                {
                    if (!IconsHelper.SetDesktopIconPositionLoop(CurrentAction.DisplayName, _iconPositionX,
                        _iconPositionY, AgentSettings.AgentLogs.AgentDebugMode ? Logger : null))
                    {
                        Logger.AddException(MiscUtils.GetCodePath(),
                            string.Format("Easy Vista app '{0}' - uuid: '{1}' - Error when setting Icons position",
                                CurrentAction.Name, CurrentAction.IdApplication));

                        return;
                    }
                }
            }
            else
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddWarning(MiscUtils.GetCodePath(),
                        string.Format(
                            "Easy Vista app '{0}' - uuid: '{1}' - Desktop shortcut doesn't exist, fix position aborted.",
                            CurrentAction.Name, CurrentAction.IdApplication));
            }
        }

        protected bool ProcessShortcutExistenceTest()
        {
            // Returns false whenever the target is missing. Whether shortcuts are also removed
            // depends on whether the action was processed before.
            if (!DoAppShortcutTargetExists())
            {
                if (PreviouslyProcessed)
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(
                                "Easy Vista app '{0}' - uuid: '{1}' - target doesn't exist anymore: removing shortcut.",
                                CurrentAction.Name, CurrentAction.IdApplication));

                    // For an action processed before, a vanished target reverts its shortcuts. A
                    // failed revert is logged only in debug mode, and the result is false in both
                    // cases.
                    if (!ProcessAssociatedRevertTaskMethod())
                        if (AgentSettings.AgentLogs.AgentDebugMode)
                            Logger.AddEvent(MiscUtils.GetCodePath(),
                                string.Format(
                                    "Easy Vista app '{0}' - uuid: '{1}' - target doesn't exist: something might have gone wrong when removing object",
                                    CurrentAction.Name, CurrentAction.IdApplication));
                }
                else
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(
                                "Easy vista App '{0}' - uuid: '{1}' - target doesn't exists: creating shortcut abort.",
                                CurrentAction.Name, CurrentAction.IdApplication));
                }

                return false;
            }

            return true;
        }

        protected void ProcessAbsentOrMaintenanceApp(ref bool ret)
        {
            // The image comes from the base64 IconStream on the action, not from IconLocation.
            var absentImage = new Base64Conversion().ImageFromBase64String(CurrentAction.IconStream);

            // Failed deletions of older icon files clear ret, but icon creation still proceeds.
            var rawSingleIcon = CreateSingleIcon(ref ret, absentImage);

            _shellLink.IconPath = rawSingleIcon;
            // The generated file holds a single icon, so index 0 is the only valid one.
            _shellLink.IconIndex = 0;
        }

        protected void DoPinToStartMenu(ref bool ret)
        {
            // URL and Windows Store apps are never pinned.
            if (
                CurrentAction.AppType == (int)VuemApplicationType.URL ||
                CurrentAction.AppType == (int)VuemApplicationType.WinStore)
                return;

            if (!CurrentAction.isPinToStartMenu.IntToBool() || !VersionInfo.IsWindows7OrGreater())
                return;

            // Windows 8 and 8.1 are excluded. Windows 7 and Windows 10 or later proceed.
            if (VersionInfo.IsWindows8OrGreater() && !VersionInfo.IsWindows10OrGreater())
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Pin to Start Menu not supported under Windows 8 and Windows 8.1");

                return;
            }

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("App '{0}' - uuid: '{1}' - Pin to Start Menu is true.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            if (AgentSettings.AgentLogs.AgentDebugMode && CurrentAction.State == (int)VuemState.Maintenance)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    string.Format(
                        "App '{0}' - uuid: '{1}' - In Maintenance mode - Pinning old icon to start menu at logoff.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // Any earlier pin is removed through the cached link before the link is rewritten and
            // pinned again.
            DeleteExistingStartMenuPinnedShortcut(ref ret);

            // The link to pin is saved into the cache folder, not the pinned icons folder. Pinning
            // works from this file.
            _shellLink.ShortCutFile = string.Format(@"{0}{1}.lnk", _refAppDataStartMenu, CurrentAction.DisplayName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Applying properties of Pin to Start Menu shortcut for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            SaveShortcut(ref ret);


            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format(
                        "App '{0}' - uuid: '{1}' - Calling UnPin ShellVerb from cache, followed by Pin Shell verb.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // The pin result decides the copies below. On failure the cached link stays but no
            // copies are made.
            var pinSuccess = IconsPinUnPin.PinToStartMenu(_shellLink.ShortCutFile, Logger);

            if (!pinSuccess)
                Logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("App '{0}' - uuid: '{1}' - Error when pinning icon to start menu (potentially).",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // After a successful pin, a copy is placed in the pinned icons folder if none is
            // there. Self-healing tests that folder for the pin's presence.
            if (pinSuccess &&
                !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder,
                    CurrentAction.DisplayName)))
                File.Copy(string.Format(@"{0}{1}.lnk", _refAppDataStartMenu, CurrentAction.DisplayName),
                    string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder,
                        CurrentAction.DisplayName));

            // When the cache already lives under the user app data path, no second copy is needed.
            if (!pinSuccess || _isSupportedFolders)
                return;

            // Keeps a copy in the user app data cache when the working cache is in LocalAppData.
            // It is written once and not overwritten if present.
            if (!File.Exists(string.Format(@"{0}{1}.lnk", _refAlwaysAppDataStartMenu, CurrentAction.DisplayName)))
                File.Copy(string.Format(@"{0}{1}.lnk", _refAppDataStartMenu, CurrentAction.DisplayName),
                    string.Format(@"{0}{1}.lnk", _refAlwaysAppDataStartMenu, CurrentAction.DisplayName));
        }

        /// <summary>
        /// Same sequence as the Start Menu pin, but with no exclusion for Windows 8 and 8.1.
        /// </summary>
        protected void DoPinToTaskBar(ref bool ret)
        {
            if (
                CurrentAction.AppType == (int)VuemApplicationType.URL ||
                CurrentAction.AppType == (int)VuemApplicationType.WinStore)
                return;

            if (!CurrentAction.isPinToTaskBar.IntToBool() || !VersionInfo.IsWindows7OrGreater())
                return;

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("App '{0}' - uuid: '{1}' - Pin to TaskBar is true.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            if (AgentSettings.AgentLogs.AgentDebugMode && CurrentAction.State == (int)VuemState.Maintenance)
                Logger.AddWarning(MiscUtils.GetCodePath(),
                    string.Format(
                        "App '{0}' - uuid: '{1}' - In Maintenance mode - Pinning old icon to taskbar at logoff.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // Because both cache folders are the same path, this removes and unpins the same
            // cached file the Start Menu pin step just used, then rewrites it.
            DeleteExistingTaskBarPinnedShortcut(ref ret);

            _shellLink.ShortCutFile = string.Format(@"{0}{1}.lnk", _refAppDataTaskBar, CurrentAction.DisplayName);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Applying properties of Pin to TaskBar shortcut for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            SaveShortcut(ref ret);


            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format(
                        "App '{0}' - uuid: '{1}' - Calling UnPin ShellVerb from cache, followed by Pin Shell verb.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            // The result drives the copies below in the same way as for the Start Menu.
            var pinSuccess = IconsPinUnPin.PinToTaskbar(_shellLink.ShortCutFile);

            if (!pinSuccess)
                Logger.AddException(MiscUtils.GetCodePath(),
                    string.Format("App '{0}' - uuid: '{1}' - Error when pinning icon to taskbar (potentially).",
                        CurrentAction.Name, CurrentAction.IdApplication));

            if (pinSuccess &&
                !File.Exists(string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder,
                    CurrentAction.DisplayName)))
                File.Copy(string.Format(@"{0}{1}.lnk", _refAppDataTaskBar, CurrentAction.DisplayName),
                    string.Format(@"{0}{1}.lnk", AgentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder,
                        CurrentAction.DisplayName));

            if (!pinSuccess || _isSupportedFolders)
                return;

            if (!File.Exists(string.Format(@"{0}{1}.lnk", _refAlwaysAppDataTaskBar, CurrentAction.DisplayName)))
                File.Copy(string.Format(@"{0}{1}.lnk", _refAppDataTaskBar, CurrentAction.DisplayName),
                    string.Format(@"{0}{1}.lnk", _refAlwaysAppDataTaskBar, CurrentAction.DisplayName));
        }

        protected string CreateSingleIcon(ref bool ret, Image myImg)
        {
            string fname;

            // Cache names combine app id, display name and revision. Maintenance uses .generixicon
            // and other states use .generix.
            var singleIconPath = string.Format(@"{0}{1}{2}_{3}_{4}.generixicon", AgentSettings.RuntimeValues.UserAppDataFolder, AgentSettings.AgentValues.IconCacheLocation, CurrentAction.IdApplication, CurrentAction.DisplayName, CurrentAction.RevisionId);
            var previousRevSingleIconPath = string.Format(@"{0}{1}{2}_{3}_{4}.generixicon", AgentSettings.RuntimeValues.UserAppDataFolder, AgentSettings.AgentValues.IconCacheLocation, CurrentAction.IdApplication, CurrentAction.DisplayName, (CurrentAction.RevisionId - 1));
            var finalFnameOverlaidAbsent = string.Format(@"{0}{1}{2}_{3}_{4}.generix", AgentSettings.RuntimeValues.UserAppDataFolder, AgentSettings.AgentValues.IconCacheLocation, CurrentAction.IdApplication, CurrentAction.DisplayName, CurrentAction.RevisionId);
            var previousRevFinalFnameOverlaidAbsent = string.Format(@"{0}{1}{2}_{3}_{4}.generix", AgentSettings.RuntimeValues.UserAppDataFolder, AgentSettings.AgentValues.IconCacheLocation, CurrentAction.IdApplication, CurrentAction.DisplayName, (CurrentAction.RevisionId-1));

            // Example: RevisionId 5 in maintenance writes "..._5.generixicon" and deletes
            // "..._4.generix" and "..._4.generixicon". The current revision's .generix file is not
            // touched in that case.
            fname = CurrentAction.State == (int)VuemState.Maintenance ? singleIconPath : finalFnameOverlaidAbsent;

            RemoveFile(ref ret, fname);
            RemoveFile(ref ret, previousRevFinalFnameOverlaidAbsent);
            RemoveFile(ref ret, previousRevSingleIconPath);

            // Maintenance icons get the absent marker overlaid. Other states use the stored image
            // as is.
            Bitmap myImage = CurrentAction.State == (int)VuemState.Maintenance
                ? new Bitmap(ImageTools.OverlayImage(myImg, ResourceIcons.Absent))
                : new Bitmap(myImg);

            var mySingleIcon = new SingleIcon(CurrentAction.Name);

            // The Vista format is used on Vista and later, and the XP format otherwise.
            var et = IconOutputFormat.WinXP;

            if (VersionInfo.IsWindowsVistaOrGreater())
                et = IconOutputFormat.Vista;

            mySingleIcon.CreateFrom(myImage, et);
            // The target file was deleted above, so the saved icon holds only this revision's
            // image.
            mySingleIcon.Save(fname);

            return fname;
        }

        protected void RemoveFile(ref bool ret, string fileFullPath)
        {
            // A missing file is treated as success, so repeated removals are harmless.
            if (!File.Exists(fileFullPath))
                return;

            try
            {
                File.Delete(fileFullPath);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                // A failed delete is always logged as an exception and clears ret. Callers
                // continue with their next step.
                ret = false;
            }
        }

        protected ShellLink.LinkDisplayMode GetDisplayModeFromString(string str)
        {
            // Matching is case-sensitive. "Normal" and "NormalWindow" map to efNOSHOWWINDOW, as
            // does anything unrecognized, including null, which C# routes to the default case.
            switch (str)
            {
                case "Minimized":
                    return ShellLink.LinkDisplayMode.efMinimized;

                case "NormalWindow":
                case "Normal":
                    return ShellLink.LinkDisplayMode.efNOSHOWWINDOW;

                case "Maximized":
                    return ShellLink.LinkDisplayMode.efMaximized;

                default:
                    return ShellLink.LinkDisplayMode.efNOSHOWWINDOW;
            }
        }

        protected void RemoveCachedObjectIcons(ref bool ret)
        {
            try
            {
                // Only the current revision's file matching the current state is removed. Files of
                // other revisions or the other state stay.
                var singleIconPath = string.Format(@"{0}{1}{2}_{3}_{4}.generixicon", AgentSettings.RuntimeValues.UserAppDataFolder, AgentSettings.AgentValues.IconCacheLocation, CurrentAction.IdApplication, CurrentAction.DisplayName, CurrentAction.RevisionId);
                var finalFnameOverlaidAbsent = string.Format(@"{0}{1}{2}_{3}_{4}.generix", AgentSettings.RuntimeValues.UserAppDataFolder, AgentSettings.AgentValues.IconCacheLocation, CurrentAction.IdApplication, CurrentAction.DisplayName, CurrentAction.RevisionId);
              
                var fname = CurrentAction.State == (int)VuemState.Maintenance ? singleIconPath : finalFnameOverlaidAbsent;

                RemoveFile(ref ret, fname);
            }
            catch
            {
                // Ignore
            }
        }

        protected void RemovePinnedToTaskBarShortcut(ref bool ret)
        {
            if (
                CurrentAction.AppType == (int)VuemApplicationType.URL ||
                CurrentAction.AppType == (int)VuemApplicationType.WinStore)
                return;

            // Nothing is removed unless the taskbar pin flag is set and the OS is Windows 7 or
            // later. RemoveApplicationShortcutsIfNeeded sets the flag first so that this check
            // passes.
            if (!CurrentAction.isPinToTaskBar.IntToBool() || !VersionInfo.IsWindows7OrGreater())
                return;

            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("Removing Pinned to TaskBar shortcut for app '{0}' - uuid: '{1}'.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                // The cached link is unpinned and deleted in every case, including when the Start
                // Menu removal kept it for this step.
                DeleteExistingTaskBarPinnedShortcut(ref ret);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                ret = false;
            }
        }

        protected void RemoveQuickLaunchShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Removing Quick Launch shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            // No flag check here. The caller decides whether Quick Launch removal applies.
            DeleteExistingQuickLaunchShortcut(ref ret);
        }

        protected void RemoveDesktopShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Removing desktop shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            DeleteExistingDesktopShortcut(ref ret);
        }

        protected void RemoveFavoritesShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Removing favorites shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            DeleteExistingFavoritesShortcut(ref ret);
        }

        protected void DisableHotkeyIfAny(string fname)
        {
            // Nothing to clear when the link is absent. A missing or unparsable hotkey on the
            // action also skips the rewrite.
            if (!File.Exists(fname))
                return;

            Keys key;

            if (!Enum.TryParse(CurrentAction.Hotkey, out key))
                return;

            try
            {
                // Opens the existing link, clears its hotkey and saves it before the caller
                // deletes the file. Failures are logged only in debug mode and do not clear ret.
                using (var shell = new ShellLink(fname))
                {
                    shell.HotKey = Keys.None;
                    shell.Save();
                }
            }
            catch (Exception ex)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        protected void RemoveStartMenuShortcut(ref bool ret)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Removing Start menu shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Computing pinned to start menu shortcut target for app '{0}' - uuid: '{1}'.",
                        CurrentAction.Name, CurrentAction.IdApplication));

            string[] startMenuPath;
            string rootStartMenuTarget;
            string subdirsFromRoot;

            // Uses the current StartMenuTarget, so only the link at the currently configured path
            // is removed.
            ComputeStartMenuTarget(out startMenuPath, out rootStartMenuTarget, out subdirsFromRoot);

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Root pinned to start menu target for app '{0}' - uuid: '{1}' - target: '{2}'.",
                        CurrentAction.Name, CurrentAction.IdApplication, rootStartMenuTarget));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Subdirs from pinned to root start menu for app '{0}' - uuid: '{1}' - target: '{2}'.",
                        CurrentAction.Name, CurrentAction.IdApplication, subdirsFromRoot));

            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(),
                    string.Format("Deleting Start menu shortcut for app '{0}' - uuid: '{1}'.", CurrentAction.Name,
                        CurrentAction.IdApplication));

            // Only the .lnk file is deleted. Folders created by CreateStartMenuTree remain.
            DeleteExistingStartMenuShortcut(ref ret, rootStartMenuTarget, subdirsFromRoot);
        }

        protected void RemovePinnedToStartMenuShortcut(ref bool ret)
        {
            if (
                CurrentAction.AppType == (int)VuemApplicationType.URL ||
                CurrentAction.AppType == (int)VuemApplicationType.WinStore)
                return;

            if (!CurrentAction.isPinToStartMenu.IntToBool() || !VersionInfo.IsWindows7OrGreater())
                return;

            // Windows 8 and 8.1 are skipped as in DoPinToStartMenu, which never pinned anything
            // there.
            if (VersionInfo.IsWindows8OrGreater() && !VersionInfo.IsWindows10OrGreater())
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        "Removing Pin to Start Menu not supported under Windows 8 and Windows 8.1");

                return;
            }

            try
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(),
                        String.Format("Removing pinned to start menu shortcut for app '{0}' - uuid: '{1}'.",
                            CurrentAction.Name, CurrentAction.IdApplication));

                DeleteExistingStartMenuPinnedShortcut(ref ret);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                ret = false;
            }
        }

        protected void DeleteExistingStartMenuPinnedShortcut(ref bool ret)
        {
            // Unpinning goes through the cached link, so it can only happen while that file still
            // exists.
            var fname = string.Format(@"{0}{1}.lnk", _refAppDataStartMenu, CurrentAction.DisplayName);

            DisableHotkeyIfAny(fname);

            if (File.Exists(fname))
            {
                try
                {
                    // A false result from the unpin call is logged but does not clear ret. Only an
                    // exception does.
                    if (!IconsPinUnPin.UnpinFromStartMenu(fname))
                        Logger.AddException(MiscUtils.GetCodePath(),
                            string.Format("App {0}' - uuid: '{1}' - Error when unpinning from start menu (potentially).",
                                CurrentAction.Name, CurrentAction.IdApplication));
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    ret = false;
                }

                // The taskbar pin shares this cached link and unpins through it, so the link is
                // kept for the taskbar removal when that pin is set.
                if (!CurrentAction.isPinToTaskBar.IntToBool())
                    RemoveFile(ref ret, fname);
            }

            // The extra copy exists only when the working cache is in LocalAppData.
            if (_isSupportedFolders)
                return;

            var finalFname = string.Format(@"{0}{1}.lnk", _refAlwaysAppDataStartMenu, CurrentAction.DisplayName);

            DisableHotkeyIfAny(finalFname);

            RemoveFile(ref ret, finalFname);
        }

        protected void DeleteExistingTaskBarPinnedShortcut(ref bool ret)
        {
            // Same file as the Start Menu cache link, because both cache fields hold the same
            // path.
            var fname = string.Format(@"{0}{1}.lnk", _refAppDataTaskBar, CurrentAction.DisplayName);

            DisableHotkeyIfAny(fname);

            if (File.Exists(fname))
            {
                try
                {
                    if (!IconsPinUnPin.UnpinFromTaskbar(fname))
                        Logger.AddException(MiscUtils.GetCodePath(),
                            string.Format(
                                "App {0}' - uuid: '{1}' - Error when unpinning from TaskBar (potentially).",
                                CurrentAction.Name, CurrentAction.IdApplication));
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                    ret = false;
                }

                // Deleted whatever the unpin outcome. This is the step that removes the link the
                // Start Menu removal kept when a taskbar pin was set.
                RemoveFile(ref ret, fname);
            }

            if (_isSupportedFolders)
                return;

            var finalFname = string.Format(@"{0}{1}.lnk", _refAlwaysAppDataTaskBar, CurrentAction.DisplayName);

            DisableHotkeyIfAny(finalFname);

            RemoveFile(ref ret, finalFname);
        }

        public bool DoAppShortcutTargetExists()
        {
            // Only bare file names go through the executable search, which writes its result to
            // fullNamApp.
            string target, fullNamApp = null;

            try
            {
                // URL and receiver apps always count as present. The checks below apply to Windows
                // Store, native and other types.
                if (CurrentAction.AppType == (int)VuemApplicationType.URL || CurrentAction.AppType == (int)VuemApplicationType.RecieverApplication)
                    return true;

                target = DynamicTokensController.ExpandEnvironmentVariables(CurrentAction.TargetPath);
                target = DynamicTokensController.ReplaceDynamicTokens(target);

                // Windows Store targets count as present if either a file or a directory exists at
                // the expanded path. Both probes use the configured network timeout.
                if (CurrentAction.AppType == (int)VuemApplicationType.WinStore)
                    return IOHelper.FileExistsAsync(target, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue) || IOHelper.DirectoryExistsAsync(target, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);

                // A name with no directory part is resolved by FindExePath first. For example,
                // "notepad.exe" is searched for, and the unresolved name itself is tested if the
                // search fails. A path such as "C:\Tools\app.exe" is tested directly below.
                if (target != null && String.IsNullOrEmpty(Path.GetDirectoryName(target)))
                    return IOHelper.FileExistsAsync(IOHelper.FindExePath(target, out fullNamApp, 1000) ? fullNamApp : target, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);

                return IOHelper.FileExistsAsync(target, AgentSettings.ExtraFeatures.AgentNetworkResourceCheckTimeoutValue);
            }
            catch (Exception ex)
            {
                // Any exception during expansion or probing counts as a missing target.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Wrapper method for applying auto level launch of application shortcut
        /// </summary>
        /// <returns>false if an issue occurs, otherwise true</returns>
        public bool ProcessApplicationAutolaunch()
        {
            // Public entry for launching. The launch is separate from shortcut creation.
            return ProcessVuemAppAutoLaunch();
        }

        /// <summary>
        /// Method wrapper for destroy ETs shortcut if desired state is not to have them present
        /// </summary>
        public void RemoveApplicationShortcutsIfNeeded()
        {
            // Removes each location whose flag is off, bringing the user's shortcuts in line with
            // the current flags. Failures are logged by the helpers.
            var ret = true;

            if (!CurrentAction.isDesktop.IntToBool())
            {
                // The desktop removal is followed by a shell change notification.
                RemoveDesktopShortcut(ref ret);
                User32Helper.Notify_ShellChange();
            }

            if (!CurrentAction.isStartMenu.IntToBool())
                RemoveStartMenuShortcut(ref ret);

            if (!CurrentAction.isQuickLaunch.IntToBool())
                RemoveQuickLaunchShortcut(ref ret);

            if (!CurrentAction.isPinToStartMenu.IntToBool())
            {
                // The pinned removal methods return early when their flag reads false. The flag is
                // therefore set to Yes to let the unpin run, and the action keeps that value
                // afterwards.
                CurrentAction.isPinToStartMenu = (int)YesNoAdmin.Yes;
                RemovePinnedToStartMenuShortcut(ref ret);
            }

            if (!CurrentAction.isPinToTaskBar.IntToBool())
            {
                CurrentAction.isPinToTaskBar = (int)YesNoAdmin.Yes;
                RemovePinnedToTaskBarShortcut(ref ret);
            }

            // Orphaned Start Menu shortcuts are cleared after every per-location removal, whatever
            // the flags.
            _cleanupController.DeleteUserOrphanedStartMenuShortcuts();
        }

        #endregion

    }

}
