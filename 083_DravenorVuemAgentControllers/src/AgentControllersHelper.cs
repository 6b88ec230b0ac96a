/*
 * Prepares the agent's runtime state before item processing and stores the results in the shared
 * agent settings, which this class and its helper both receive. It opens the data provider link
 * and decides whether the agent can run. It records whether the current user is a local admin,
 * resolves the user's shell folders and reads the domain type. It then picks the configuration
 * items aimed at this user and logs them in priority order. OpenDataConnection must succeed first,
 * because the domain check and the working set both read the data repository it initializes.
 */
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Shell;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.Libraries.Common;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Principal;

namespace Dravenor.Vuem.Agent.Controllers
{
    public class AgentControllersHelper
    {
        readonly ILogger _logger;
        readonly IAgentSettings _agentSettings;

        /// <summary>
        /// Built with the same logger and settings as this class, so folders it creates use the
        /// paths written into RuntimeValues.
        /// </summary>
        readonly VuemAgentHelper _vuemAgentHelper;

        public AgentControllersHelper(ILogger logger, IAgentSettings agentSettings)
        {
            _logger = logger;
            _agentSettings = agentSettings;

            _vuemAgentHelper = new VuemAgentHelper(_logger, _agentSettings);
        }

        /// <summary>
        /// Open communication with the Agent DataProvider core to evaluate the BrokerConnectionCredentialsType and IsCacheReady then assign a data provider into the Repository
        /// </summary>
        public bool OpenDataConnection()
        {
            //First of all we must open communication with AgentDataProvider
            var ipcProxyClient = new AgentProxyClient(_logger);
            // Any exception from opening, querying or initializing ends the method with false
            // after its message is logged, so callers get a plain success flag and never an
            // exception.
            try
            {
                ipcProxyClient.Open();
                // Stored before the offline check so the cache state is recorded even when the
                // method goes on to return false.
                _agentSettings.RuntimeValues.IsCacheReady = ipcProxyClient.IsCacheReady();
                //Initial check, if agent has no cache in OfflineMode and no broker connection stop service, because agent has no chance to do something. 
                if (ipcProxyClient.BrokerConnectivityState() == ConnectivityState.Offline && !ipcProxyClient.IsCacheReady())
                {
                    // Both conditions must hold to stop. An offline broker with a ready cache
                    // continues, and so does an online broker with no cache.
                    _logger.AddException(MiscUtils.GetCodePath(),
                        "Problem with cache and/or broker connection - DataProvider is not available. Stopping service.");

                    return false;
                }

                // The repository is initialized before the IsOpened check further down, so a
                // connection reported as closed still leaves a repository assigned when the method
                // returns false.
                _agentSettings.InitializeDataRepository(ipcProxyClient);

                // The broker mode is only logged when the broker is online and settings do not
                // force the cache. An offline run with a ready cache reaches here without this
                // event.
                if (ipcProxyClient.BrokerConnectivityState() == ConnectivityState.Online && !_agentSettings.OfflineMode.UseCacheEvenIfOnline)
                {
                    _logger.AddEvent(MiscUtils.GetCodePath(),
                        string.Format("Use broker connection in {0} Mode.", ipcProxyClient.BrokerConnectionCredentialsType()));
                }
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }

            // This check runs only when no exception was thrown. It catches an Open call that
            // returned without failing but left the client unopened.
            if (!ipcProxyClient.IsOpened)
            {
                _logger.AddException(MiscUtils.GetCodePath(), "Cannot open ipcProxyClient connection");
                return false;
            }

            return true;
        }

        //close data connection
        public void CloseDataConnection()
        {
            try
            {
                // Failures while closing are logged and swallowed, so shutdown goes on even if the
                // repository cannot be closed cleanly.
                _agentSettings.DataRepository.CloseDataRepositoryConnection();
            }
            catch (Exception e)
            {
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
            }
        }

        /// <summary>
        /// Interigate the OS and check the user privileges in relation to local admin
        /// </summary>
        public void CheckIfUserAdmin()
        {
            var principal = WindowsIdentity.GetCurrent();

            // On Vista or later the check receives the identity's token handle, and on earlier
            // systems it receives the identity object. Either way the result is only stored in
            // RuntimeValues.
            _agentSettings.RuntimeValues.IsCurrentUserLocalAdmin =
                VersionInfo.IsWindowsVistaOrGreater() ? 
                UserRightsHelper.IsLocalAdmin(principal.Token) :
                UserRightsHelper.IsLocalAdmin(principal);
        }

        /// <summary>
        /// Retrieve all special folders from OS where files/shortcuts should be stored or restored
        /// </summary>
        public void RetrieveSpecialFolders()
        {
            _agentSettings.RuntimeValues.UserStartMenuFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.StartMenu);

            _agentSettings.RuntimeValues.UserStartMenuProgramsFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Programs);
            _agentSettings.RuntimeValues.UserStartMenuStartupFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Startup);

            _agentSettings.RuntimeValues.UserDesktopFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Desktop);

            _agentSettings.RuntimeValues.UserFavoritesFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Favorites);

            // AppData has to be resolved before the Quick Launch path below, which is built by
            // appending to it.
            _agentSettings.RuntimeValues.UserAppDataFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.RoamingAppData);

            _agentSettings.RuntimeValues.UserLocalAppDataFolder =
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.LocalAppData);

            //QuickLaunch folder must be constructed via UserAppData because is not standard OS folder
            _agentSettings.RuntimeValues.UserQuickLaunchFolder =
                _agentSettings.RuntimeValues.UserAppDataFolder
                + @"\Microsoft\Internet Explorer\Quick Launch\";

            if (VersionInfo.IsWindows7OrGreater())
            {
                _agentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder =
                    _agentSettings.RuntimeValues.UserQuickLaunchFolder + @"User Pinned\TaskBar\";

                _agentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder =
                    _agentSettings.RuntimeValues.UserQuickLaunchFolder + @"User Pinned\StartMenu\";

                _agentSettings.RuntimeValues.UserImplicitAppShortcutsPinnedIconsFolder =
                    _agentSettings.RuntimeValues.UserQuickLaunchFolder + @"User Pinned\ImplicitAppShortcuts\";

                // Runs after all three pinned paths are assigned, since the helper shares these
                // settings and so sees the paths through them.
                _vuemAgentHelper.CreateQuickLaunchAndPinnedIconsFolders();
            }

            LogAgentSpecialFolders();
        }

        public void LogAgentSpecialFolders()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserStartMenu folder: " + _agentSettings.RuntimeValues.UserStartMenuFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserStartMenuPrograms folder: " + _agentSettings.RuntimeValues.UserStartMenuProgramsFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserStartMenuStartup folder: " + _agentSettings.RuntimeValues.UserStartMenuStartupFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserDesktop folder: " + _agentSettings.RuntimeValues.UserDesktopFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserFavorites folder: " + _agentSettings.RuntimeValues.UserFavoritesFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserAppData folder: " + _agentSettings.RuntimeValues.UserAppDataFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserLocalAppData folder: " + _agentSettings.RuntimeValues.UserLocalAppDataFolder);
            _logger.AddEvent(MiscUtils.GetCodePath(), @"UserQuickLaunch folder: " + _agentSettings.RuntimeValues.UserQuickLaunchFolder);

            if (VersionInfo.IsWindows7OrGreater())
            {
                _logger.AddEvent(MiscUtils.GetCodePath(), @"UserTaskBarPinnedIcon folder: " + _agentSettings.RuntimeValues.UserTaskBarPinnedIconsFolder);
                _logger.AddEvent(MiscUtils.GetCodePath(), @"UserStartMenuPinnedIcons folder: " + _agentSettings.RuntimeValues.UserStartMenuPinnedIconsFolder);
                _logger.AddEvent(MiscUtils.GetCodePath(), @"UserImplicitAppShortcutsPinnedIcons folder: " + _agentSettings.RuntimeValues.UserImplicitAppShortcutsPinnedIconsFolder);
            }
        }

        public bool CheckDomainType()
        {
            _logger.AddEvent(MiscUtils.GetCodePath(), @"Agent try to check OU membership (AD or Entra ID) for appropriate processing");

            try
            {
                _agentSettings.RuntimeValues.DomainType = _agentSettings.DataRepository.RetrieveDomainType();
                // Only DomainType.Domain gets the domain message. Every other value is logged as
                // Entra ID membership.
                _logger.AddEvent(MiscUtils.GetCodePath(),
                    _agentSettings.RuntimeValues.DomainType == DomainType.Domain
                    ? @"Agent needs access to domain or at least to one DC"
                    : @"Agent is member of Entra ID device OU");
            }
            catch (Exception e)
            {
                // On failure DomainType keeps whatever value it had before, and the caller gets
                // false.
                _logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }

            return true;
        }


        public void CreateWorkingSet(ConcurrentDictionary<VUEMItem, string> workingSet, IList<string> userGroups)
        {
            // The dictionary is cleared first, so it holds only the items found in this pass,
            // keyed by item with the resolved display name as value.
            workingSet.Clear();

            string itemMappedName;
            bool isItemTargetedToThisUser;
            string mappedUser;
            var currentUserSid = _agentSettings.RuntimeValues.CurrentUserSid;
            mappedUser = _agentSettings.RuntimeValues.MappedUser;

            //User name from user group list, username from user context list or Login Username
            //only items that have targeted user groups matching the user session user groups will be applied
            //Runtime items that stay in User Context might have user group assigned, but user name or login name is for sure SID of user that run agent used
            foreach (var vuemItem in _agentSettings.DataRepository.ItemsList)
            {
                // The name is looked up before targeting is tested, both for the debug log and as
                // the value stored in the working set.
                itemMappedName = _agentSettings.DataRepository.GetNameFromItemsSidsDictionary(vuemItem.Name);
                if (_agentSettings.AgentLogs.AgentDebugMode)
                    _logger.AddEvent(MiscUtils.GetCodePath(), $@"Check targeted/assigned user <{itemMappedName}> with {vuemItem.Name}");

                isItemTargetedToThisUser = false;
                // The item's Name is matched against three things in turn: the session's groups,
                // then the current user's SID, then the mapped user. The first match marks the
                // item as targeted, and the later tests are skipped.
                if (userGroups.Contains(vuemItem.Name)) //user(s) groups that this VUEM item is targeted considered matching of domain user groups
                {
                    isItemTargetedToThisUser = true;
                }
                else if (currentUserSid == vuemItem.Name) //VUEM items constructed only for the user is generally consider personalization to the user settings e.g. icons
                {
                    isItemTargetedToThisUser = true;
                }
                else if (!string.IsNullOrEmpty(mappedUser) && mappedUser == vuemItem.Name)
                {
                    isItemTargetedToThisUser = true;
                }

                if (isItemTargetedToThisUser)
                {
                    // Only State 1 is treated as enabled. A targeted item with State 0, or any
                    // other value, is left out and is only reported in debug mode.
                    if (vuemItem.State == 1)
                    {
                        if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $@"Evaluate and add candidate for refresh with assigned user <{itemMappedName}> the corresponding {vuemItem.Name}");
                        // TryAdd keeps the first entry for a key, so an item that appears twice in
                        // ItemsList keeps the name from its first pass.
                        workingSet.TryAdd(vuemItem, itemMappedName);
                    }
                    else if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), $@"The targeted user <{itemMappedName}> which correspond to {vuemItem.Name} is disabled. Its evaluation will be skipped");
                }
            }
        }

        /// <summary>
        /// Evaluate and sort order for refresh by Configured Priority
        /// </summary>
        public void SortWorkingSetAccordingToConfiguredPriorities(ConcurrentDictionary<VUEMItem, string> workingSet)
        {
            if (_agentSettings.AgentLogs.AgentDebugMode) _logger.AddEvent(MiscUtils.GetCodePath(), @"Sorting Refresh Set by Item Priority...");
            // The comparison orders entries by their item's Priority through CompareTo, which puts
            // a lower Priority before a higher one. Priorities 3, 1, 2 would be listed as 1, 2, 3.
            var sortedSet = workingSet.OrderBy((s1, s2) => s1.Key.Priority.CompareTo(s2.Key.Priority));

            _logger.AddEvent(MiscUtils.GetCodePath(), @"Finished Sorting Refresh Set by Priority. VUEM items will be applied in the following order:");
            // Each line shows the mapped name in angle brackets followed by the item's raw Name,
            // so both the readable and the stored identifier appear in the log.
            foreach (var item in sortedSet)
                _logger.AddEvent(MiscUtils.GetCodePath(), @"<" + item.Value + @"> " + item.Key.Name);
        }
    }
}
