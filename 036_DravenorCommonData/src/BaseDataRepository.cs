/*
 * Wraps calls to a data proxy of type TData so they run under one ReaderWriterLockSlim and only
 * once a proxy has been assigned. Derived repositories pass delegates to the wrapper methods,
 * which take the read or write lock, call CheckContractState and then run the delegate, so a new
 * proxy assigned through DataProxy waits for calls already under way. The static and instance
 * helpers in the Core region rebuild cached lists and dictionaries under locks the caller
 * supplies. They map SIDs to account names and Active Directory GUIDs or SIDs to name and id
 * pairs, looking up and caching entries on demand when a key is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions.Metadata;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Security;

using Obrotro.DirectoryServices;
using Obrotro.DirectoryServices.ActiveDirectory;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Common.Data
{
    /// <summary>
    /// Defines a base class to be extended by our data repositories
    /// </summary>
    public class BaseDataRepository<TData> : IDisposable where TData: class
    {
        #region "Fields"

        /// <summary>
        /// Stays null until DataProxy is set; every wrapper checks it through CheckContractState
        /// and throws while it is null.
        /// </summary>
        protected TData _dataProxy = null;

        /// <summary>
        /// Locks access to the Data object from the WCF service
        /// </summary>
        protected readonly ReaderWriterLockSlim _dataProxyLocker = new ReaderWriterLockSlim();

        #region IDisposable Support
        /// <summary>
        /// Makes Dispose idempotent, so a second call returns before touching the already disposed
        /// lock.
        /// </summary>
        bool disposed = false;

        /// <summary>
        /// Disposes the lock only on the explicit Dispose path; on the finalizer path (disposing
        /// false) it only sets the flag, because the lock is a managed object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                _dataProxyLocker.Dispose();
            }

            disposed = true;
        }
        #endregion

        #endregion

        #region "Constructors"

        /// <summary>
        /// Protected, so the class is only created through derived repositories, which must then
        /// set DataProxy before any wrapper call.
        /// </summary>
        protected BaseDataRepository()
        {
        }

        #endregion

        /// <summary>
        /// After this call the lock is disposed, so any later wrapper call or DataProxy assignment
        /// fails when it tries to take the lock.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region "Properties"

        /// <summary>
        /// Write-only; the write lock makes an assignment wait until every delegate running under
        /// the read or write lock has returned, so no call sees the proxy change part way through.
        /// </summary>
        public TData DataProxy
        {
            set
            {
                using (_dataProxyLocker.GetWriteLock())
                {
                    _dataProxy = value;
                }
            }
        }

        /// <summary>
        /// Finalizer path: passes false so the managed lock is left alone during finalization.
        /// </summary>
        ~BaseDataRepository()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Does nothing here; derived repositories can override it to release their connection.
        /// </summary>
        public virtual void CloseDataRepositoryConnection()
        {}

        #region "Generalized Functions"

        /// <summary>
        /// Runs the delegate under the shared read lock, so many such calls can run at once while
        /// DataProxy assignment is held off; throws before calling func if no proxy is set.
        /// </summary>
        protected T LockedInvoke<T>(Func<T> func)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return func();
            }
        }

        protected void LockedInvoke(Action func)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                func();
            }
        }

        /// <summary>
        /// Struct and class variants differ only in the generic constraint; both return whatever
        /// list the delegate builds, under the read lock.
        /// </summary>
        protected IList<T> GetItems<T>(Func<IList<T>> getItems) where T : struct
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItems();
            }
        }

        protected IList<T> GetClassItems<T>(Func<IList<T>> getItems) where T : class
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItems();
            }
        }

        protected IList<T> GetItems<T>(long siteId, Func<long, IList<T>> getItems) where T : struct
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItems(siteId);
            }
        }

        protected IList<T> GetItems<T>(string groupName, long siteId, Func<string, long, IList<T>> getItems) where T : struct
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItems(groupName, siteId);
            }
        }

        /// <summary>
        /// These date-range reads take the write lock, so each one runs alone and blocks every
        /// other wrapper call until it returns.
        /// </summary>
        protected IList<T> GetItems<T>(DateTime startDate, DateTime endDate, long startId, Func<DateTime, DateTime, long, IList<T>> getItems) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return getItems(startDate, endDate, startId);
            }
        }

        protected IList<T> GetItems<T>(DateTime startDate, DateTime endDate, Func<DateTime, DateTime, IList<T>> getItems) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return getItems(startDate, endDate);
            }
        }

        protected string GetItem(string item, Func<string, string> getItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItem(item);
            }
        }

        protected long GetItem(string item, long id, Func<string, long, long> getItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItem(item, id);
            }
        }

        /// <summary>
        /// Runs the check under the exclusive write lock rather than the shared read lock.
        /// </summary>
        protected bool IsItem<T>(T item, Func<T, bool> isItem) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return isItem(item);
            }
        }

        /// <summary>
        /// Create, update and the delete wrappers below hold the write lock, so they never overlap
        /// each other or any read-locked call.
        /// </summary>
        protected bool CreateOrUpdateItem<T>(T item, Func<T, bool> createOrUpdateItem) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return createOrUpdateItem(item);
            }
        }

        protected bool CreateOrUpdateItems<T>(IEnumerable<T> items, Func<IEnumerable<T>, bool> createOrUpdateItems) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return createOrUpdateItems(items);
            }
        }

        protected bool CreateOrUpdateClassItem<T>(T item, Func<T, bool> createOrUpdateItem) where T : class
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return createOrUpdateItem(item);
            }
        }

        protected bool CreateOrUpdateClassItems<T>(IEnumerable<T> items, Func<IEnumerable<T>, bool> createOrUpdateItems) where T : class
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return createOrUpdateItems(items);
            }
        }

        /// <summary>
        /// Turns the struct into its numeric id through GetItemId before calling the delegate; an
        /// unsupported struct type throws ArgumentException while the write lock is held, and the
        /// delegate is not called.
        /// </summary>
        protected bool DeleteItem<T>(T item, Func<long, bool> deleteItem) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                var id = GetItemId(item);
                return deleteItem(id);
            }
        }

        protected bool DeleteClassItem<T>(T item, Func<T, bool> deleteItem) where T : class
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return deleteItem(item);
            }
        }

        protected bool DeleteItem<T>(T item, Func<T, bool> deleteItem) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return deleteItem(item);
            }
        }

        protected bool DeleteItems<T>(IEnumerable<T> items, Func<IEnumerable<T>, bool> deleteItems) where T : struct
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return deleteItems(items);
            }
        }

        protected bool DeleteItems(DateTime startDate, DateTime endDate, Func<DateTime, DateTime, bool> deleteItems)
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return deleteItems(startDate, endDate);
            }
        }

        protected bool DeleteItems(Func<bool> deleteItems)
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                CheckContractState();
                return deleteItems();
            }
        }

        #region "Helper Functions"
        /// <summary>
        /// Maps each supported entry struct to its own id field: SampleId for the two monitoring
        /// entries, IdProcess, IdUser, ActionId, or Id for the two statistic entries.
        /// </summary>
        protected static long GetItemId<T>(T item) where T : struct
        {
            // Boxes the struct so the type tests below can be run against one object.
            var itemAsValueType = (ValueType)item;

            if (itemAsValueType is LocalSystemMonitoringEntry)
                return ((LocalSystemMonitoringEntry)itemAsValueType).SampleId;

            if (itemAsValueType is LocalProcessMonitoringEntry)
                return ((LocalProcessMonitoringEntry)itemAsValueType).SampleId;

            if (itemAsValueType is LocalProcessEntry)
                return ((LocalProcessEntry)itemAsValueType).IdProcess;

            if (itemAsValueType is LocalUserEntry)
                return ((LocalUserEntry)itemAsValueType).IdUser;

            if (itemAsValueType is LocalProcessOptimizationEntry)
                return ((LocalProcessOptimizationEntry)itemAsValueType).ActionId;

            if (itemAsValueType is LocalAgentStatisticEntry)
                return ((LocalAgentStatisticEntry)itemAsValueType).Id;

            if (itemAsValueType is LocalUserStatisticEntry)
                return ((LocalUserStatisticEntry)itemAsValueType).Id;

            // Any struct not listed above ends here, so adding a new entry type that needs
            // deleting by id means adding a branch.
            throw new ArgumentException("Provided item type is not supported by this function");
        }
        #endregion
        #endregion

        #region "Common API Helpers"

        protected IList<T> GetItems<T>(string userId, Func<string, IList<T>> getItems) where T : struct
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItems(userId);
            }
        }

        protected T GetItem<T>(Func<T> getItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItem();
            }
        }

        protected T GetItem<T>(string itemId, string userId, Func<string, string, T> getItem) where T : struct
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItem(itemId, userId);
            }
        }

        protected long GetItemId(string itemId, string userId, Func<string, string, long> getItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItem(itemId, userId);
            }
        }

        protected string GetItem(string actionGroupId, int actionType, long idAction, Func<string, int, long, string> getItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return getItem(actionGroupId, actionType, idAction);
            }
        }

        protected bool DoItemExists(string itemName, Func<string, bool> isItemExists)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return isItemExists(itemName);
            }
        }

        protected bool DoItemExists(string itemName, long siteId, Func<string, long, bool> isItemExists)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return isItemExists(itemName, siteId);
            }
        }

        protected bool DoItemExists(string itemName, long siteId, long itemId, Func<string, long, long, bool> isItemExists)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return isItemExists(itemName, siteId, itemId);
            }
        }

        protected bool DoItemExists(string itemId, string userId, Func<string, string, bool> isItemExists)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return isItemExists(itemId, userId);
            }
        }

        protected bool IsActionAssigned(string actionId, Func<string, bool> isActionAssigned)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return isActionAssigned(actionId);
            }
        }

        protected bool DeleteItem(string itemId, Func<string, bool> deleteItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return deleteItem(itemId);
            }
        }

        protected bool DeleteItem(long itemId, Func<long, bool> deleteItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return deleteItem(itemId);
            }
        }

        protected bool DeleteItem(string itemId, string userId, Func<string, string, bool> deleteItem)
        {
            using (_dataProxyLocker.GetReadLock())
            {
                CheckContractState();
                return deleteItem(itemId, userId);
            }
        }

        /// <summary>
        /// Called inside every wrapper after the lock is taken, so the null test and the delegate
        /// both see the same proxy value.
        /// </summary>
        protected void CheckContractState()
        {
            if (_dataProxy == null)
            {
                throw new NullReferenceException("The data proxy has not been set to a valid object or you are using azure table storages as shared configuration storage");
            }
        }
        #endregion

        #region "Core"
        /// <summary>
        /// Empties the collection and then refills it from getItems while holding the caller's
        /// write lock, so readers using that locker never see a half-filled list; if enumerating
        /// getItems throws, the collection is left empty.
        /// </summary>
        protected static void RefreshList<T>(ICollection<T> settingList, ReaderWriterLockSlim locker, IEnumerable<T> getItems)
        {
            using (locker.GetWriteLock())
            {
                // Clear runs before getItems is enumerated by ToList, so the source must not
                // depend on the contents of settingList.
                settingList.Clear();
                // ReSharper disable once RedundantEnumerableCastCall
                getItems.ToList().ForEach(settingList.Add);
            }
        }

        /// <summary>
        /// Same as RefreshList, with the element type restricted to classes.
        /// </summary>
        protected static void RefreshClassList<T>(ICollection<T> settingList, ReaderWriterLockSlim locker, IEnumerable<T> getItems)
            where T : class
        {
            using (locker.GetWriteLock())
            {
                settingList.Clear();
                // ReSharper disable once RedundantEnumerableCastCall
                getItems.ToList().ForEach(settingList.Add);
            }
        }

        /// <summary>
        /// Rebuilds the SID to account name cache: reads the item list under its read lock and
        /// rewrites the dictionary under its write lock, taking the collection lock first.
        /// </summary>
        protected void UpdateSidsDictionnary<T>(ReaderWriterLockSlim collectionLocker, ReaderWriterLockSlim dictionnaryLocker, ICollection<T> itemsList, IDictionary sidsDictionnary)
            where T : struct
        {
            using (collectionLocker.GetReadLock())
            using (dictionnaryLocker.GetWriteLock())
            {
                // The rebuild starts from an empty dictionary, so names from earlier item lists
                // drop out.
                sidsDictionnary.Clear();

                // We get all items that are users from the list of items passed in parameters.
                HashSet<string> namesSet = new HashSet<string>();

                // ReSharper disable once RedundantEnumerableCastCall
                itemsList.ToList().ForEach(item => namesSet.Add(GetItemName(item)));

                // Only names matching ProcessManager.VUEMAnySIDRegExPattern are passed on for
                // translation; every other name gets no dictionary entry.
                List<string> validIdsList = new List<string>();
                foreach (string name in namesSet)
                {
                    // We are only dealing with valid ids here.
                    if (Regex.IsMatch(name, ProcessManager.VUEMAnySIDRegExPattern))
                    {
                        validIdsList.Add(name);
                    }
                }

                // We try to get the sids for the users that we can.
                IdentityReferenceCollection sidsWeWantToTranslate = UserSidHelper.GetSidsCollectionFromStringList(validIdsList.ToList());

                // The loop below pairs this collection with sidsWeWantToTranslate by index, so it
                // relies on both having the same count and order.
                IdentityReferenceCollection ntAccountsCollection = UserSidHelper.TranslateSidsCollectionToNtAccountsCollection(sidsWeWantToTranslate);

                for (int i = 0; i < sidsWeWantToTranslate.Count; i++)
                {
                    // We too have to check the returned value for each SID.
                    const string isValidRegex = ProcessManager.VUEMAnySIDRegExPattern;

                    // The translated value for the SID at the same index.
                    var userDisplayName = ntAccountsCollection[i].ToString();

                    // The translated value still matches the SID pattern, meaning no account name
                    // came back; the entry then gets a placeholder name instead of the raw SID.
                    if (Regex.IsMatch(userDisplayName, isValidRegex))
                    {
                        // Check to see if this sid is well known.
                        const string wellKnownTypePrefix = "WellKnown\\";
                        // Default placeholder used for any SID that is not the administrator
                        // account.
                        var accountName = "Unknown";
                        var tmpSID = new SecurityIdentifier(userDisplayName);
                        if (tmpSID.IsWellKnown(WellKnownSidType.AccountAdministratorSid))
                        {
                            // Admin (RID 500)
                            accountName = wellKnownTypePrefix + "AccountAdministratorSid";
                        }

                        // Dictionary.Add throws on a duplicate key, so this depends on each
                        // translated SID string appearing once; the HashSet above removes repeated
                        // input names.
                        sidsDictionnary.Add(sidsWeWantToTranslate[i].ToString(), accountName);
                    }
                    else
                    {
                        // Normal case: the SID maps to the account name returned by translation.
                        sidsDictionnary.Add(sidsWeWantToTranslate[i].ToString(), userDisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Cloud variant: fills the dictionary straight from the items' own names and DN or name
        /// values, without directory translation and without clearing existing entries first.
        /// </summary>
        protected void UpdateSidsDictionnaryOnCloud<T>(ReaderWriterLockSlim collectionLocker, ReaderWriterLockSlim dictionnaryLocker, ICollection<T> itemsList, IDictionary sidsDictionnary)
            where T : struct
        {
            using (collectionLocker.GetReadLock())
            using (dictionnaryLocker.GetWriteLock())
            {
                //Note: No need to create a Dictionnary of SID->NTAccount to avoid calling
                //UserSidHelper.TranslateSidsCollectionToNtAccountsCollection because it is alw a pass-through when running on cloud.
                //Note: If Dictionnary of SID->NTAccount is not added, we will call GetNtAccountFromStringSid for all items and still deduplicate NtAccounts
                //using their lower case local
                var lstSids = new List<string>();
                // Both lists are built from the same item order, so index i in lstSids and
                // lstLaUpnOrNTaccount refers to the same item.
                itemsList.ToList().ForEach(item => lstSids.Add(GetItemName(item)));
                var lstLaUpnOrNTaccount = new List<string>();
                // GetItemDN only accepts VUEMItem and throws ArgumentException for any other
                // struct, so this method in practice needs a list of VUEMItem.
                itemsList.ToList().ForEach(item => lstLaUpnOrNTaccount.Add(GetItemDN(item)));
                //Check for duplication in sids before
                //Add entry to sidsSet if the pair (sidsSet->NtAccount) that we will try to add isn't already the contained in the dictionnary
                for (int i=0; i<lstSids.Count; i++)
                {
                    // The first item seen for a SID wins; for example, items (S1, dnA) then (S1,
                    // dnB) leave S1 mapped to dnA, and a key already in the dictionary from an
                    // earlier call keeps its old value.
                    if (!sidsDictionnary.Contains(lstSids[i]))
                    sidsDictionnary.Add(lstSids[i], lstLaUpnOrNTaccount[i]);
                }
            }
        }

        /// <summary>
        /// Reads the object's Name on a thread-pool task and waits at most 10 seconds; returns true
        /// with the name on success, and false with an empty name if the read throws, the object is
        /// not an ActiveDirectoryObject, or the wait times out.
        /// </summary>
        protected static bool TryGetADObjectName(Obrotro.DirectoryServices.ActiveDirectory.ActiveDirectoryObject adObject, out string adObjectName)
        {
            adObjectName = string.Empty;
            // The object is passed as the task state argument and cast back inside the lambda.
            Task<Tuple<bool, string>> task = Task<Tuple<bool, string>>.Factory.StartNew((ado) =>
                {
                    var directoryObject = ado as ActiveDirectoryObject;
                    // A null or differently typed state gives a failed result without reading any
                    // property.
                    if (directoryObject == null)
                        return new Tuple<bool, string>(false, string.Empty);
                    var result = string.Empty;
                    // Any exception from reading Name is caught here and turned into a false
                    // result, so it never surfaces through task.Result.
                    try
                    {
                        result = directoryObject.Name;
                    }
                    catch
                    {
                        return new Tuple<bool, string>(false, string.Empty);
                    }
                    return new Tuple<bool, string>(true, result);
                }, adObject);

            // If we can get result within 10 seconds, then validate and assign
            if (task.Wait(10000))
            {
                // The task finished in time, so Result returns at once; Item1 says whether the
                // name read succeeded.
                adObjectName = task.Result.Item2;
                return task.Result.Item1;
            }

            // otherwise invalidate the result to query UPN instead
            adObjectName = string.Empty;
            // On timeout the task is not cancelled and keeps running in the background; its result
            // is ignored.
            return false;
        }

        /// <summary>
        /// Rebuilds the OU cache: each distinct item id is looked up as a GUID in the directory and
        /// stored as a (name, ou.Id) tuple under that id.
        /// </summary>
        protected void UpdateAdObjectsOuDictionnary<T>(ReaderWriterLockSlim collectionLocker, ReaderWriterLockSlim dictionnaryLocker, ICollection<T> itemsList, IDictionary idsDictionnary, ActiveDirectoryService directoryService)
            where T : struct
        {
            using (collectionLocker.GetReadLock())
            using (dictionnaryLocker.GetWriteLock())
            {
                // Starts from an empty dictionary, so Add below only fails if the same id were
                // seen twice, which the HashSet prevents.
                idsDictionnary.Clear();

                HashSet<string> idsSet = new HashSet<string>();

                // ReSharper disable once RedundantEnumerableCastCall
                itemsList.ToList().ForEach(ou => idsSet.Add(GetItemName(ou)));

                foreach (var id in idsSet)
                {
                    // The id string is converted to a GUID and then to its octet form for the
                    // search filter; only the first match is used, and a result that is not an
                    // ActiveDirectoryOu is skipped.
                    var searchConstraints = new ActiveDirectorySearchRequest("(GUID=" + id.ToGuid().ToOctet() + ")");
                    var ou = directoryService.Find(searchConstraints).FirstOrDefault() as ActiveDirectoryOu;
                    if (ou != null)
                    {
                        var name = string.Empty;
                        // Prefers the Name property; if that read fails or times out, the name
                        // falls back to the last segment of Cn.
                        if (TryGetADObjectName(ou, out name))
                        {
                            idsDictionnary.Add(id, new Tuple<string, string>(name, ou.Id));
                        }
                        else
                        {
                            // Fallback example: a Cn of "corp.local/Sales/East" splits into three
                            // parts and yields "East".
                            var cnSplitted = ou.Cn.Split(new char[] { '/' });
                            // A Cn with no '/' gives a single part, and the id then gets no entry
                            // at all.
                            if (cnSplitted.Length >= 2)
                            {
                                var cn = cnSplitted[cnSplitted.Length - 1];
                                idsDictionnary.Add(id, new Tuple<string, string>(cn, ou.Id));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rebuild as UpdateAdObjectsOuDictionnary, but each id is looked up by objectSid and
        /// any ActiveDirectoryObject result is accepted.
        /// </summary>
        protected void UpdateAdObjectsObjDictionnary<T>(ReaderWriterLockSlim collectionLocker, ReaderWriterLockSlim dictionnaryLocker, ICollection<T> itemsList, IDictionary idsDictionnary, ActiveDirectoryService directoryService)
            where T : struct
        {
            using (collectionLocker.GetReadLock())
            using (dictionnaryLocker.GetWriteLock())
            {
                idsDictionnary.Clear();

                HashSet<string> idsSet = new HashSet<string>();

                // ReSharper disable once RedundantEnumerableCastCall
                itemsList.ToList().ForEach(ou => idsSet.Add(GetItemName(ou)));

                foreach (var id in idsSet)
                {
                    // The id string is converted to a SID form for the objectSid filter.
                    var searchConstraints = new ActiveDirectorySearchRequest(string.Format("(objectSid={0})", id.ToSid()));
                    var ou = directoryService.Find(searchConstraints).FirstOrDefault() as ActiveDirectoryObject;
                    if (ou != null)
                    {
                        var name = string.Empty;
                        if (TryGetADObjectName(ou, out name))
                        {
                            idsDictionnary.Add(id, new Tuple<string, string>(name, ou.Id));
                        }
                        else
                        {
                            var cnSplitted = ou.Cn.Split(new char[] { '/' });
                            if (cnSplitted.Length >= 2)
                            {
                                var cn = cnSplitted[cnSplitted.Length - 1];
                                idsDictionnary.Add(id, new Tuple<string, string>(cn, ou.Id));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached tuple if present; otherwise it queries the directory through
        /// TryGetOuNameAndSafeAddToGuidDictionnary and caches a successful result.
        /// </summary>
        protected Tuple<string, string> SafeGetOuNameFromGuidDictionnary(string key, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            using (dictionnaryLocker.GetReadLock())
            {
                // The read lock covers only this lookup.
                if (dictionnary.Contains(key))
                    return (Tuple<string, string>)dictionnary[key];
            }

            // This runs after the read lock is released, because the fallback takes the write lock
            // itself and ReaderWriterLockSlim does not let a thread move from a read lock to a
            // write lock.
            return TryGetOuNameAndSafeAddToGuidDictionnary(key, dictionnaryLocker, dictionnary);
        }

        protected Tuple<string, string> SafeGetCnNameFromSidDictionnary(string key, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            using (dictionnaryLocker.GetReadLock())
            {
                if (dictionnary.Contains(key))
                    return (Tuple<string, string>)dictionnary[key];
            }

            return TryGetCnNameAndSafeAddToSidDictionnary(key, dictionnaryLocker, dictionnary);
        }

        protected string SafeGetValueFromSidDictionnary(string key, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            using (dictionnaryLocker.GetReadLock())
            {
                if (dictionnary.Contains(key))
                    return dictionnary[key].ToString();
            }

            return TryTranslateAndSafeAddToSidDictionnary(key, dictionnaryLocker, dictionnary);
        }

        /// <summary>
        /// Reverse lookup: scans the cached values for an exact match and returns its key; if
        /// nothing matches, translates the account to a SID and caches that pair.
        /// </summary>
        protected string SafeGetKeyFromDictionnary(string value, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            using (dictionnaryLocker.GetReadLock())
            {
                // The cast requires the dictionary to be a Dictionary<string, string>; any other
                // IDictionary throws InvalidCastException.
                var dictionnarySnapshot = (Dictionary<string, string>)dictionnary;
                // Linear scan; if several keys share the value, the first one in enumeration order
                // is returned.
                if (dictionnarySnapshot.Any(kvPair => kvPair.Value == value))
                    return dictionnarySnapshot.FirstOrDefault((kvPair) => kvPair.Value == value).Key;
            }

            // Runs outside the read lock, for the same reason as the other Safe getters: the
            // fallback takes the write lock.
            return TryTranslateValueAndSafeAddToSidDictionnary(value, dictionnaryLocker, dictionnary);
        }

        /// <summary>
        /// Opens its own ActiveDirectoryService per call, finds the OU by GUID and caches the
        /// (name, id) tuple; Name is preferred, then the last Cn segment.
        /// </summary>
        protected static Tuple<string, string> TryGetOuNameAndSafeAddToGuidDictionnary(string key, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            using (var directoryService = new ActiveDirectoryService())
            {
                var searchConstraints = new ActiveDirectorySearchRequest("(GUID=" + key.ToGuid().ToOctet() + ")");
                var ou = directoryService.Find(searchConstraints).FirstOrDefault() as ActiveDirectoryOu;
                if (ou != null)
                {
                    var name = string.Empty;
                    if (TryGetADObjectName(ou, out name))
                    { 
                        var result = new Tuple<string, string>(name, ou.Id);
                        using (dictionnaryLocker.GetWriteLock())
                        {
                            // Indexer assignment overwrites rather than throwing, so a key added
                            // by another thread between the earlier read and this write does no
                            // harm.
                            dictionnary[key] = result;
                        }

                        return result;
                    }
                    var cnSplitted = ou.Cn.Split(new char[] { '/' });
                    if (cnSplitted.Length >= 2)
                    {
                        var result = new Tuple<string, string>(cnSplitted[cnSplitted.Length - 1], ou.Id);
                        using (dictionnaryLocker.GetWriteLock())
                        {
                            dictionnary[key] = result;
                        }

                        return result;
                    }
                }

                // Not-found result: the key itself with id "0"; it is not cached, so the next
                // lookup for this key queries the directory again.
                return new Tuple<string, string>(key, "0");
            }
        }

        protected static Tuple<string, string> TryGetCnNameAndSafeAddToSidDictionnary(string key, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            using (var directoryService = new ActiveDirectoryService())
            {
                var searchConstraints = new ActiveDirectorySearchRequest(string.Format("(objectSid={0})", key.ToSid()));
                var ou = directoryService.Find(searchConstraints).FirstOrDefault() as ActiveDirectoryObject;
                if (ou != null)
                {
                    var name = string.Empty;
                    if (TryGetADObjectName(ou, out name))
                    {
                        var result = new Tuple<string, string>(name, ou.Id);
                        using (dictionnaryLocker.GetWriteLock())
                        {
                            dictionnary[key] = result;
                        }

                        return result;
                    }
                    var cnSplitted = ou.Cn.Split(new char[] { '/' });
                    if (cnSplitted.Length >= 2)
                    {
                        var result = new Tuple<string, string>(cnSplitted[cnSplitted.Length - 1], ou.Id);
                        using (dictionnaryLocker.GetWriteLock())
                        {
                            dictionnary[key] = result;
                        }

                        return result;
                    }
                }

                return new Tuple<string, string>(key, "0");
            }
        }

        /// <summary>
        /// Translates a SID string to an account name and caches it, overwriting any existing entry
        /// for that key.
        /// </summary>
        protected static string TryTranslateAndSafeAddToSidDictionnary(string key, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            var value = UserSidHelper.GetNtAccountFromStringSid(key);

            using (dictionnaryLocker.GetWriteLock())
            {
                // Stored whatever GetNtAccountFromStringSid returns, so the next
                // SafeGetValueFromSidDictionnary call for this key is served from the cache.
                dictionnary[key] = value;
            }

            return value;
        }

        /// <summary>
        /// Translates an account name to a SID and stores SID to name, replacing an existing entry
        /// for that SID; returns the SID.
        /// </summary>
        protected static string TryTranslateValueAndSafeAddToSidDictionnary(string value, ReaderWriterLockSlim dictionnaryLocker, IDictionary dictionnary)
        {
            var key = UserSidHelper.GetSidFromStringNtAccount(value);

            using (dictionnaryLocker.GetWriteLock())
            {
                // Remove before Add keeps Add from throwing when the SID is already cached with a
                // different value.
                if (dictionnary.Contains(key))
                    dictionnary.Remove(key);

                dictionnary.Add(key, value);
            }

            return key;
        }
        #endregion

        /// <summary>
        /// Returns the identifying string of a supported struct: Name for VUEMItem,
        /// VUEMAdministrator and UserInformation, and ADObjectId for VUEMADObject.
        /// </summary>
        protected static string GetItemName<T>(T item) where T: struct
        {
            // Boxing the value lets the type tests below run in the listed order.
            var itemAsValueType = (ValueType)item;

            if (itemAsValueType is VUEMItem)
            {
                return ((VUEMItem)itemAsValueType).Name;
            }

            if (itemAsValueType is VUEMAdministrator)
            {
                return ((VUEMAdministrator)itemAsValueType).Name;
            }

            if (itemAsValueType is UserInformation)
            {
                return ((UserInformation)itemAsValueType).Name;
            }

            if (itemAsValueType is VUEMADObject)
            {
                return ((VUEMADObject)itemAsValueType).ADObjectId;
            }

            // Any other struct type throws, which also stops the dictionary builders that call
            // this method.
            throw new ArgumentException("Provided item type is not supported by this function");
        }

        /// <summary>
        /// Returns the DistinguishedName of a VUEMItem, falling back to its Name when the DN is
        /// null or empty; every other type throws ArgumentException.
        /// </summary>
        protected static string GetItemDN<T>(T item) where T : struct
        {
            var itemAsValueType = (ValueType)item;

            if (itemAsValueType is VUEMItem)
            {
                var vuemItem = (VUEMItem)itemAsValueType;
                // For example, an item with an empty DN and the name "S-1-5-21-..." returns that
                // name.
                if (!string.IsNullOrEmpty(vuemItem.DistinguishedName))
                    return vuemItem.DistinguishedName;
                return vuemItem.Name;
            }
            throw new ArgumentException("Provided item type is not supported by this function");
        }
    }
}
