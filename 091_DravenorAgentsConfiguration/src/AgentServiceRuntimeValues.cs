/*
 * Holds an agent service's changeable runtime state, plus a cache that maps NT account names to
 * SID strings, so that several threads can use both. Each runtime property reads its field under a
 * shared read lock and writes it under an exclusive write lock, and all properties use the same
 * lock. Each single property is therefore read or written whole, but reading several in a row is
 * not one consistent snapshot. The name cache has its own lock, which allows recursion. Single
 * lookups check the cache under a read lock; on a miss they resolve through UserSidHelper with no
 * lock held and store the result under a write lock. Bulk adds resolve only the names not yet
 * cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// There is no constructor, so fields start at the initializers below or at their type
    /// defaults. UserSid, InstanceGuid, the timestamps and NetworkInformation read null until set,
    /// SiteId reads 0, and the string paths read empty.
    /// </summary>
    public class AgentServiceRuntimeValues
    {
        private AgentRegistrationState m_registrationState;
        private long m_siteId;
        private bool m_isRdsHost;
        private bool m_isAgentRegistered;
        private object m_networkInformationObject;

        private Guid? m_instanceGuid;
        private DateTime? m_lastSynchronizationTime;
        private DateTime? m_instanceStartTime;

        private DomainType m_domainType;
        private string m_userSid;

        private ServiceKeyAuthMode m_serviceKeyAuth;

        private NetJoinStatus m_netJoinStatus;

        /// <summary>
        /// This lock uses the default no-recursion policy, so a thread that tries to take it again
        /// while already holding it gets a LockRecursionException. Each accessor below takes it
        /// exactly once.
        /// </summary>
        private readonly ReaderWriterLockSlim m_runtimeValuesLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Keys are NT account names and values are SID strings. The dictionary is built with the
        /// default comparer, so key matches are ordinal and case-sensitive, while
        /// GetNameFromDictionary matches values case-insensitively.
        /// </summary>
        private readonly Dictionary<string, string> m_itemsNamesDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Because this lock is separate from m_runtimeValuesLock, holding one never blocks
        /// accessors that use the other.
        /// </summary>
        private readonly ReaderWriterLockSlim m_itemsNamesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Name of the virtual Agent.  e.g. Maps to the WEM site being executed against
        /// </summary>
        private string m_siteName = string.Empty;

        /// <summary>
        /// Local var allowing use of UPM configuration as inside-a-bool (actual is 0;1;-1)
        /// </summary>
        private int? m_upmConfigurationStatus = -1;

        private string m_componentsPath = string.Empty;
        private string m_agentPath = string.Empty;

        /// <summary>
        /// Reads Offline until some caller assigns another state.
        /// </summary>
        private ConnectivityState m_connectivityState = ConnectivityState.Offline;

        private string m_hardwareId = string.Empty;
        private string m_computerModel = string.Empty;
        private string m_currentRunningSessionAgentSystemRole = string.Empty;

        /// <summary>
        /// Starts at -1 rather than null, so readers see -1 until the first assignment; null
        /// appears only if a caller stores it.
        /// </summary>
        private int? m_lastSynchronizationState = -1;

        /// <summary>
        /// Get the SID from an NT account name, getting from the ItemsNtAccounts dictionary if it's present, 
        /// calculating if its not
        /// </summary>
        /// <param name="ntAccountName"></param>
        /// <returns></returns>
        [NotNull]
        public string GetSidFromItemsNamesDictionary([NotNull] string ntAccountName)
        {
            // Casting to the non-generic IDictionary lets GetFromDictionary use Contains and the
            // object indexer; the stored value comes back through ToString.
            return GetFromDictionary(ntAccountName, m_itemsNamesLock, (IDictionary)m_itemsNamesDictionary);
        }

        /// <summary>
        /// Get the Nt Account Name from an SID, getting from the ItemsNtAccounts dictionary if it's present, 
        /// calculating if its not
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        [NotNull]
        public string GetNameFromItemsNamesDictionary(string sid)
        {
            // The cache is keyed by name, so a SID lookup scans the values instead of hashing; its
            // cost grows with the number of cached accounts.
            return GetNameFromDictionary(sid, m_itemsNamesLock, m_itemsNamesDictionary);
        }

        /// <summary>
        /// Resolves and caches SIDs, in one batch call, for the given names that are not yet keys;
        /// names already cached keep their stored SID. For example, input [A, B, B] with A cached
        /// gives newlyAddedItems [B, B], which dedupes to [B] and one resolution.
        /// </summary>
        public void SafeAddToItemsNtAccountsDictionary([NotNull] List<string> ntAccountNames)
        {
            List<string> newlyAddedItems;

            // Get the list of new items not current stored,
            // Use a read lock so that the contents of the dictionary can be safely interrogated
            using (m_itemsNamesLock.GetReadLock())
            {
                // ItemsNtAccounts_ContainsKey returns true for names that are not keys, so only
                // uncached names, duplicates included, are kept here.
                newlyAddedItems = ntAccountNames.Where(ItemsNtAccounts_ContainsKey).ToList();
            }

            // When the input is empty or every name is already cached, this returns without taking
            // the write lock or calling the resolver.
            if (newlyAddedItems.Count == 0)
            {
                return;
            }

            // Get the SIDs for the new names, use a write lock that the dictionary can be safely updated
            using (m_itemsNamesLock.GetWriteLock())
            {
                // Only calculate SID's for unique items.
                var cleanItems = new HashSet<string>(newlyAddedItems).ToList();

                // It is more efficient to calculate all the SIDs at once, due to the overheads within .Net
                List<string> sidsFromStringNtAccounts = UserSidHelper.GetSidsFromStringNtAccounts(cleanItems);

                for (var i = 0; i < cleanItems.Count; i++)
                {
                    // cleanItems.count should be equal to sidsFromStringNtAccounts.Count
                    // Assumed cleanItems[i] is the NT account matching sidsFromStringNtAccounts[i]
                    string ntAccountName = cleanItems[i];
                    string sid = sidsFromStringNtAccounts[i];

                    // The read lock was released before the write lock was taken, so another
                    // thread may have cached some of these names in between. The indexer
                    // assignment replaces such an entry instead of throwing on a duplicate key.
                    m_itemsNamesDictionary[ntAccountName] = sid;
                }
            }
        }

        /// <summary>
        /// After clearing, later lookups resolve each name again through UserSidHelper and refill
        /// the cache.
        /// </summary>
        public void ClearItemsNtAccountsDictionary()
        {
            using (m_itemsNamesLock.GetWriteLock())
            {
                m_itemsNamesDictionary.Clear();
            }
        }

        /// <summary>
        /// Name-to-SID lookup: returns the cached SID when the name is a key, and otherwise
        /// resolves and stores it. The lock and dictionary are passed in; the only caller here
        /// passes the name cache and its lock.
        /// </summary>
        [NotNull]
        private string GetFromDictionary([NotNull] string item, [NotNull] ReaderWriterLockSlim rwLockSlim, [NotNull] IDictionary dictionary)
        {
            using (rwLockSlim.GetReadLock())
            {
                if (dictionary.Contains(item))
                {
                    // Returning inside the using block still releases the read lock before the
                    // caller sees the value.
                    return dictionary[item].ToString();
                }
            }

            // The read lock is released before the lookup, so two threads missing the same name
            // can both reach GetFromDictionaryNoLoad. The second one then overwrites the entry
            // stored by the first.
            return GetFromDictionaryNoLoad(item, rwLockSlim, dictionary);
        }

        /// <summary>
        /// The name is resolved with no lock held, so the resolution does not hold readers back;
        /// only the store step takes the write lock. The indexer adds or replaces, so a name stored
        /// concurrently by another thread does not cause an exception.
        /// </summary>
        [NotNull]
        private static string GetFromDictionaryNoLoad([NotNull] string item, [NotNull] ReaderWriterLockSlim rwLockSlim, [NotNull] IDictionary dictionary)
        {
            var dictionaryValue = UserSidHelper.GetSidFromStringNtAccount(item);

            using (rwLockSlim.GetWriteLock())
            {
                dictionary[item] = dictionaryValue;
            }

            return dictionaryValue;
        }

        /// <summary>
        /// Given a SID, attempt first to retrieve the matching NT account name from the dictionary
        /// If it's not present, then calculate it, and add it for later use
        /// </summary>
        /// <param name="item"></param>
        /// <param name="rwLockSlim"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        [NotNull]
        private string GetNameFromDictionary([NotNull] string item, [NotNull] ReaderWriterLockSlim rwLockSlim, [NotNull] Dictionary<string, string> dictionary)
        {
            // SID-to-name lookup: values are compared ignoring case, so a query "s-1-5-18" matches
            // a stored "S-1-5-18".
            using (rwLockSlim.GetReadLock())
            {
                Dictionary<string, string> itemsNamesDictionary = dictionary;

                // On a hit, the key of the first matching entry in enumeration order is returned;
                // if two names map to the same SID, only that first one is ever reported.
                if (itemsNamesDictionary.Any(entry => entry.Value.Equals(item, StringComparison.OrdinalIgnoreCase)))
                {
                    return itemsNamesDictionary.FirstOrDefault(entry => entry.Value.Equals(item, StringComparison.OrdinalIgnoreCase)).Key;
                }
            }

            // A miss falls through after the read lock is released, because a thread holding the
            // read lock cannot take the write lock that the store step needs, even under
            // SupportsRecursion.
            return GetNameFromDictionaryNoLoad(item, rwLockSlim, dictionary);
        }

        /// <summary>
        /// gets NtAccountName from SID manually if not present in the dictionary; adds to dictionary after retrieval
        /// </summary>
        /// <param name="item"></param>
        /// <param name="rwLockSlim"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        [NotNull]
        private static string GetNameFromDictionaryNoLoad([NotNull] string item, [NotNull] ReaderWriterLockSlim rwLockSlim, [NotNull] IDictionary dictionary)
        {
            // The SID is resolved to an account name without the lock. That name becomes the key
            // and the queried SID the value, keeping the cache's name-to-SID direction.
            string dictionaryValue = UserSidHelper.GetNtAccountFromStringSid(item);

            using (rwLockSlim.GetWriteLock())
            {
                // Removing and then adding replaces an entry already cached for this name, for
                // example one stored with a SID string that differs only in case. Add alone would
                // throw on the duplicate key.
                if (dictionary.Contains(dictionaryValue))
                {
                    dictionary.Remove(dictionaryValue);
                }

                dictionary.Add(dictionaryValue, item);
            }

            // Returns the resolved account name, which is now a key in the cache.
            return dictionaryValue;
        }

        #region MemberVars

        /// <summary>
        /// Every property in this region follows the same pattern: a read lock for get and a write
        /// lock for set, all on m_runtimeValuesLock.
        /// </summary>
        public string SiteName
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_siteName;
                }

            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_siteName = value;
                }
            }
        }

        public AgentRegistrationState RegistrationState
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_registrationState;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_registrationState = value;
                }
            }
        }

        /// <summary>
        /// Starts at -1 from its field initializer; the existing field comment lists 0, 1 and -1 as
        /// the values in use, and null is possible only if assigned.
        /// </summary>
        public int? UPMConfigurationStatus
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_upmConfigurationStatus;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_upmConfigurationStatus = value;
                }
            }
        }

        public long SiteId
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_siteId;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_siteId = value;
                }
            }
        }

        public string ComponentsPath
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_componentsPath;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_componentsPath = value;
                }
            }
        }

        public string AgentPath
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_agentPath;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_agentPath = value;
                }
            }
        }

        /// <summary>
        /// Reads Offline until first assigned.
        /// </summary>
        public ConnectivityState ConnectivityState
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_connectivityState;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_connectivityState = value;
                }
            }
        }

        public bool IsRdsHost
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_isRdsHost;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_isRdsHost = value;
                }
            }
        }

        public bool IsAgentRegistered
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_isAgentRegistered;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_isAgentRegistered = value;
                }
            }
        }

        public string HardwareId
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_hardwareId;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_hardwareId = value;
                }
            }
        }

        /// <summary>
        /// Only the reference is guarded by the lock; the object it points to is shared with every
        /// caller that reads it, and the lock does not guard changes made to it.
        /// </summary>
        public object NetworkInformation
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_networkInformationObject;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_networkInformationObject = value;
                }
            }
        }

        public string ComputerModel
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_computerModel;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_computerModel = value;
                }
            }
        }

        /// <summary>
        /// Reads null until set, so callers must handle the no-value case.
        /// </summary>
        public Guid? InstanceGuid
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_instanceGuid;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_instanceGuid = value;
                }
            }
        }

        public DateTime? LastSynchronizationTime
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_lastSynchronizationTime;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_lastSynchronizationTime = value;
                }
            }
        }

        /// <summary>
        /// Starts at -1 from its field initializer, like UPMConfigurationStatus, rather than null.
        /// </summary>
        public int? LastSynchronizationState
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_lastSynchronizationState;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_lastSynchronizationState = value;
                }
            }
        }

        public DateTime? InstanceStartTime
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_instanceStartTime;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_instanceStartTime = value;
                }
            }
        }

        public DomainType DomainType
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_domainType;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_domainType = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other string properties, this field has no initializer, so it reads null, not
        /// an empty string, until assigned.
        /// </summary>
        public string UserSid
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_userSid;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_userSid = value;
                }
            }
        }

        public string CurrentRunningSessionAgentSystemRole
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_currentRunningSessionAgentSystemRole;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_currentRunningSessionAgentSystemRole = value;
                }
            }
        }

        public ServiceKeyAuthMode ServiceKeyAuth
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_serviceKeyAuth;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_serviceKeyAuth = value;
                }
            }
        }

        /// <summary>
        /// Wraps m_netJoinStatus; the property name differs from the field name, but the locking is
        /// the same as the other properties.
        /// </summary>
        public NetJoinStatus ComputerDomainJoinStatus
        {
            get
            {
                using (m_runtimeValuesLock.GetReadLock())
                {
                    return m_netJoinStatus;
                }
            }
            set
            {
                using (m_runtimeValuesLock.GetWriteLock())
                {
                    m_netJoinStatus = value;
                }
            }
        }

        #endregion MemberVars
        /// <summary>
        /// Returns true when accountName is not a key. It reads the dictionary without taking a
        /// lock, so callers must already hold m_itemsNamesLock, as
        /// SafeAddToItemsNtAccountsDictionary does with its read lock.
        /// </summary>
        private bool ItemsNtAccounts_ContainsKey([NotNull] string accountName)
        {
            return !m_itemsNamesDictionary.ContainsKey(accountName);
        }
    }
}
