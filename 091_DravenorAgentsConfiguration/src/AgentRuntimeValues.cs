/*
 * Holds the agent's runtime state: session, user, host and folder values that one part of the
 * agent writes and others read from any thread, plus a cache that maps NT account names to SID
 * strings. Every scalar property except MappedUser takes a shared reader/writer lock for each
 * single get or set. Readers can run together and a writer runs alone, but no group of properties
 * is read as one consistent snapshot. The SID cache has its own lock. It is filled one name at a
 * time on a miss, or in bulk ahead of lookups, and it can be emptied so that later lookups resolve
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Nothing here is computed. Each property returns whatever was last set, or the field's
    /// initial value if nothing has been set yet.
    /// </summary>
    public class AgentRuntimeValues
    {
        #region Members

        /// <summary>
        /// Guards every backing field below except _mappedUser. It uses the default NoRecursion
        /// policy, so a thread holding it must not take it again, because ReaderWriterLockSlim
        /// throws LockRecursionException in that case. The accessors avoid this by never calling
        /// one another.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockSlimRuntime = new ReaderWriterLockSlim();
        /// <summary>
        /// Cache from account name to the string produced by UserSidHelper. Keys use the default
        /// ordinal, case-sensitive string comparer, so names that differ only in case are cached as
        /// separate entries.
        /// </summary>
        private readonly Dictionary<string, string> _itemsnamesDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Kept separate from the runtime lock so that cache work and property access never wait on
        /// each other. Recursion is allowed, but a thread still cannot upgrade a held read lock to
        /// a write lock, which is why the methods below release the read lock before taking the
        /// write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockSlimItemsNamesDictionary =
            new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        
        private VuemAgentType _vuemAgentType;
        /// <summary>
        /// These string fields start as string.Empty rather than null, so their getters return ""
        /// until a value is set. The string fields from _clientIpAddress down start as null
        /// instead.
        /// </summary>
        private string _siteName = string.Empty;
        private string _userName = string.Empty;
        private string _componentsPath = string.Empty;
        private string _userStartMenuFolder = string.Empty;
        private string _userStartMenuProgramsFolder = string.Empty;
        private string _userFavoritesFolder = string.Empty;
        private string _userStartMenuStartupFolder = string.Empty;
        private string _userDesktopFolder = string.Empty;
        private string _userAppDataFolder = string.Empty;
        private string _userLocalAppDataFolder = string.Empty;
        private string _userQuickLaunchFolder = string.Empty;
        private string _userTaskBarPinnedIconsFolder = string.Empty;
        private string _userStartMenuPinnedIconsFolder = string.Empty;
        private string _userImplicitAppShortcutsPinnedIconsFolder = string.Empty;
        /// <summary>
        /// Value-type fields start at their defaults: 0 for the numbers, false for the flags and
        /// the zero value of each enum. A caller therefore cannot tell "never set" from a real zero
        /// or false.
        /// </summary>
        private int _windowsMinorVersion;
        private int _windowsMajorVersion;
        private int _rdsSessionId;
        private bool _isSystemAccount;
        private long _siteId;
        private DomainType _domainType;
        private ConnectivityState _connectivityState;
        private bool _uiAgentSplashScreenHidden;
        private bool _isCacheReady;
        private bool _isCurrentUserLocalAdmin;
        private ShellExecutionContext _shellExecutionContext;
        /// <summary>
        /// Nullable, so null marks a value that was never set, unlike the value-type fields above.
        /// </summary>
        private Guid? _sessionGuid;
        private DateTime? _agentStartTime;
        private DateTime? _agentSyncTasksEndTime;
        private DateTime? _agentAsyncTasksEndTime;
        private bool _isRdsHost;
        private string _clientIpAddress;
        private string _clientName;
        private bool _inputLocked;
        private string _computerName;
        private string _logonServer;
        private string _mainIpAddress;
        private string _currentUserSid;
        /// <summary>
        /// Marked volatile instead of being guarded by a lock. Each read sees the latest completed
        /// write without blocking, but the value is not coordinated with the lock-guarded fields.
        /// </summary>
        private volatile string _mappedUser;

        #endregion

        #region Accessors

        /// <summary>
        /// Returns the cached SID string for an account name, resolving and caching it on a miss.
        /// The lookup holds only the read lock, the resolution holds no lock, and the store takes
        /// the write lock. If two threads miss on the same name at once, both resolve it and the
        /// later write overwrites the earlier one. A null name makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public string GetSidFromItemsNamesDictionary(string ntAccountName)
        {
            using (_lockSlimItemsNamesDictionary.GetReadLock())
            {
                if (_itemsnamesDictionary.ContainsKey(ntAccountName))
                {
                    return _itemsnamesDictionary[ntAccountName].ToString();
                }
            }

            // Resolved outside both locks so that other threads can read or fill the cache
            // meanwhile. Whatever the helper returns is cached and returned as-is, including on
            // later hits.
            var sidFromStringNtAccount = UserSidHelper.GetSidFromStringNtAccount(ntAccountName);

            // Taken only after the read lock above has been released, since acquiring the write
            // lock while holding the read lock throws even with recursion enabled.
            using (_lockSlimItemsNamesDictionary.GetWriteLock())
            {
                // Uses indexer assignment rather than Add, so a value stored in the meantime by a
                // racing thread or by SafeAddToItemsNtAccountsDictionary is replaced instead of
                // raising a duplicate-key exception.
                _itemsnamesDictionary[ntAccountName] = sidFromStringNtAccount;
            }

            return sidFromStringNtAccount;
        }

        /// <summary>
        /// Pre-fills the cache for a batch of names with a single resolution call. Names already
        /// cached are skipped, and duplicates in the input are resolved once. Example: input
        /// ["A","B","A","C"] with "B" cached gives missing ["A","A","C"], then distinct ["A","C"];
        /// one helper call with two names follows, and A gets result 0 and C gets result 1. A null
        /// list, or a null name in it, makes the LINQ call or ContainsKey throw.
        /// </summary>
        public void SafeAddToItemsNtAccountsDictionary(List<string> ntAccountNames)
        {
            var keysToBeAdded = new List<string>();

            using (_lockSlimItemsNamesDictionary.GetReadLock())
            {
                // The filter runs under the read lock because AddRange enumerates the Where at
                // once. The list can still hold names that another thread adds before the write
                // lock is taken; those are resolved again and overwritten below.
                keysToBeAdded.AddRange(ntAccountNames.Where(key => !_itemsnamesDictionary.ContainsKey(key)));
            }

            // Returns without taking the write lock when the input is empty or every name is
            // already cached.
            if (keysToBeAdded.Count == 0) return;

            using (_lockSlimItemsNamesDictionary.GetWriteLock())
            {
                // Deduplicated inside the write lock. The HashSet's order is whatever it yields,
                // but the same list feeds both the helper call and the loop, so positions line up.
                var distinctKeysToBeAdded = new HashSet<string>(keysToBeAdded).ToList();
                // Resolution runs while the write lock is held, so every cache reader and writer
                // waits for this call. The loop expects the result to have at least one entry per
                // name, in the same order as the list passed in.
                var sidsFromStringNtAccounts = UserSidHelper.GetSidsFromStringNtAccounts(distinctKeysToBeAdded);

                for (var i = 0; i < distinctKeysToBeAdded.Count; i++)
                {
                    var key = distinctKeysToBeAdded[i];
                    var value = sidsFromStringNtAccounts[i];

                    // Overwrites rather than adds, for the same reason as in
                    // GetSidFromItemsNamesDictionary.
                    _itemsnamesDictionary[key] = value;
                }
            }
        }

        /// <summary>
        /// Empties the cache under the write lock. Afterwards every name is resolved afresh on its
        /// next lookup or prefill.
        /// </summary>
        public void ClearItemsNtAccountsDictionary()
        {
            using (_lockSlimItemsNamesDictionary.GetWriteLock())
            {
                _itemsnamesDictionary.Clear();
            }
        }

        /// <summary>
        /// Each accessor holds the shared runtime lock only within its using block. A set on any
        /// property waits for all current reads of every property, not just this one.
        /// </summary>
        public string SiteName
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _siteName;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _siteName = value;
                }
            }
        }

        /// <summary>
        /// A reader that needs several values together, such as user name and site name, can see
        /// one updated and the other not, because each property locks on its own.
        /// </summary>
        public string UserName
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userName;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userName = value;
                }
            }
        }

        /// <summary>
        /// Starts as string.Empty. The setter stores any value as given, with no check on the path.
        /// </summary>
        public string ComponentsPath
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _componentsPath;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _componentsPath = value;
                }
            }
        }

        /// <summary>
        /// Like the other folder properties below, the setter stores null as given. A getter that
        /// started out returning "" can therefore return null after such a set.
        /// </summary>
        public string UserStartMenuFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userStartMenuFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userStartMenuFolder = value;
                }
            }
        }

        public string UserStartMenuProgramsFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userStartMenuProgramsFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userStartMenuProgramsFolder = value;
                }
            }
        }

        public string UserFavoritesFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userFavoritesFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userFavoritesFolder = value;
                }
            }
        }

        public string UserStartMenuStartupFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userStartMenuStartupFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userStartMenuStartupFolder = value;
                }
            }
        }

        public string UserDesktopFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userDesktopFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userDesktopFolder = value;
                }
            }
        }
        
        public string UserAppDataFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userAppDataFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userAppDataFolder = value;
                }
            }
        }

        public string UserLocalAppDataFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userLocalAppDataFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userLocalAppDataFolder = value;
                }
            }
        }

        public string UserQuickLaunchFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userQuickLaunchFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userQuickLaunchFolder = value;
                }
            }
        }

        public string UserTaskBarPinnedIconsFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userTaskBarPinnedIconsFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userTaskBarPinnedIconsFolder = value;
                }
            }
        }

        public string UserStartMenuPinnedIconsFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userStartMenuPinnedIconsFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userStartMenuPinnedIconsFolder = value;
                }
            }
        }

        /// <summary>
        /// The last of the folder properties. It follows the same pattern: initially "", one lock
        /// acquisition per access, and no validation of the stored value.
        /// </summary>
        public string UserImplicitAppShortcutsPinnedIconsFolder
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _userImplicitAppShortcutsPinnedIconsFolder;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _userImplicitAppShortcutsPinnedIconsFolder = value;
                }
            }
        }

        /// <summary>
        /// Returns the enum's zero value until first set.
        /// </summary>
        public VuemAgentType RunningAgentType
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _vuemAgentType;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _vuemAgentType = value;
                }
            }
        }

        /// <summary>
        /// Major and minor versions are separate properties with separate lock acquisitions. A
        /// reader comparing both can see a half-updated pair while a writer sets them one after the
        /// other.
        /// </summary>
        public int WindowsMinorVersion
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _windowsMinorVersion;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _windowsMinorVersion = value;
                }
            }
        }

        public int WindowsMajorVersion
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _windowsMajorVersion;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _windowsMajorVersion = value;
                }
            }
        }

        public int RdsSessionId
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _rdsSessionId;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _rdsSessionId = value;
                }
            }
        }

        /// <summary>
        /// Reads false until set, which is the same value as a genuine false.
        /// </summary>
        public bool IsSystemAccount
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _isSystemAccount;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _isSystemAccount = value;
                }
            }
        }

        /// <summary>
        /// A long, so the lock also keeps each read and write whole on 32-bit processes, where a
        /// bare 64-bit access is not atomic.
        /// </summary>
        public long SiteId
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _siteId;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _siteId = value;
                }
            }
        }

        public DomainType DomainType
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _domainType;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _domainType = value;
                }
            }
        }

        /// <summary>
        /// Has a public setter, so the value can change between two reads. A caller that branches
        /// on it more than once should copy it to a local first.
        /// </summary>
        public ConnectivityState ConnectivityState
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _connectivityState;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _connectivityState = value;
                }
            }
        }

        public bool UiAgentSplashScreenHidden
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _uiAgentSplashScreenHidden;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _uiAgentSplashScreenHidden = value;
                }
            }
        }

        public bool IsCacheReady
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _isCacheReady;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _isCacheReady = value;
                }
            }
        }

        public bool IsCurrentUserLocalAdmin
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _isCurrentUserLocalAdmin;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _isCurrentUserLocalAdmin = value;
                }
            }
        }

        public ShellExecutionContext ShellExecutionContext
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _shellExecutionContext;
                }
            }

            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _shellExecutionContext = value;
                }
            }
        }

        /// <summary>
        /// Nullable. The getter returns null until set, and a setter can reset it to null.
        /// </summary>
        public Guid? SessionGuid
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _sessionGuid;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _sessionGuid = value;
                }
            }
        }

        /// <summary>
        /// The three timestamps are independent properties. Nothing here orders them or checks that
        /// an end time follows the start time.
        /// </summary>
        public DateTime? AgentStartTime
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _agentStartTime;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _agentStartTime = value;
                }
            }
        }

        public DateTime? AgentSyncTasksEndTime
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _agentSyncTasksEndTime;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _agentSyncTasksEndTime = value;
                }
            }
        }

        public DateTime? AgentASyncTasksEndTime
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _agentAsyncTasksEndTime;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _agentAsyncTasksEndTime = value;
                }
            }
        }

        public bool IsRdsHost
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _isRdsHost;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _isRdsHost = value;
                }
            }
        }

        /// <summary>
        /// Null until set, unlike the folder properties, so string operations on the result need a
        /// null check first.
        /// </summary>
        public string ClientIpAddress
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _clientIpAddress;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _clientIpAddress = value;
                }
            }
        }

        public string ClientName
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _clientName;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _clientName = value;
                }
            }
        }

        public bool InputLocked
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _inputLocked;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _inputLocked = value;
                }
            }
        }

        public string ComputerName
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _computerName;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _computerName = value;
                }
            }
        }

        public string LogonServer
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _logonServer;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _logonServer = value;
                }
            }
        }

        public string MainIpAddress
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _mainIpAddress;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _mainIpAddress = value;
                }
            }
        }

        /// <summary>
        /// Independent of the SID cache. Storing a value here does not add it to the dictionary,
        /// and clearing the dictionary does not touch it.
        /// </summary>
        public string CurrentUserSid
        {
            get
            {
                using (_lockSlimRuntime.GetReadLock())
                {
                    return _currentUserSid;
                }
            }
            set
            {
                using (_lockSlimRuntime.GetWriteLock())
                {
                    _currentUserSid = value;
                }
            }
        }

        /// <summary>
        /// Takes no lock and relies on the volatile field instead. A get never blocks behind a
        /// writer of other properties, and MappedUser can be updated while the runtime lock is held
        /// elsewhere.
        /// </summary>
        public string MappedUser
        {
            get => _mappedUser;
            set => _mappedUser = value;
        }

        #endregion

    }
}
