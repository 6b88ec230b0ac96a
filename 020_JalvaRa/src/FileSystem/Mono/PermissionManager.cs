/*
 * Singleton that locks or unlocks directories through native calls and tracks guards that hold a
 * permission on a directory for a while. GuaranteeFolderPermissions applies a permission and
 * stores a PermissionGuard under a counter id. The first guarded call on a directory records the
 * state it found in _basePermissions, and when the last guard for that directory is released, that
 * state is reapplied and the record dropped. The public methods lock the instance around all
 * dictionary work, and most of them normalize the path first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using JalvaRa.Diagnostics;
using JalvaRa.SyncEngine;
using JalvaRa.Utils;

namespace JalvaRa.FileSystem.Mono
{
    public class PermissionManager : IPermissionManager
    {
        /// <summary>
        /// Created eagerly by the static initializer; the private constructor means Instance is the
        /// way to reach it.
        /// </summary>
        private static readonly PermissionManager _instance = new PermissionManager();
        private PermissionManager()
        {
            this._objectIdGenerator = new ObjectIDGenerator();
            this._permissionGuards = new Dictionary<long, PermissionGuard>();
            this._basePermissions = new Dictionary<string, Permissions>();
        }

        /// <summary>
        /// Gets a Singleton object for PermissionManager
        /// </summary>
        public static PermissionManager Instance
        {
            get
            {
                return PermissionManager._instance;
            }
        }

        /// <summary>
        /// Live guards keyed by the id handed out in GuaranteeFolderPermissions.
        /// </summary>
        private IDictionary<long, PermissionGuard> _permissionGuards;
        private ObjectIDGenerator _objectIdGenerator;
        private long _lastGuardId;
        /// <summary>
        /// For each directory, the permission to restore once its last guard is released; an entry
        /// exists only between the first guarded call and that release.
        /// </summary>
        private IDictionary<string, Permissions> _basePermissions;

        /// <summary>
        /// The three native calls return SfResult, and every caller treats anything other than
        /// Success as a failure. SfIsFileLocked reports its answer through the ref flag.
        /// </summary>
        [DllImport("libSFFileMonitor.I", CharSet = CharSet.Ansi, EntryPoint = "SfLockDirectory")]
        internal static extern SfResult SfLockDirectory([In, MarshalAs(UnmanagedType.LPStr)] string directoryPath);

        [DllImport("libSFFileMonitor.I", CharSet = CharSet.Ansi, EntryPoint = "SfUnlockDirectory")]
        internal static extern SfResult SfUnlockDirectory([In, MarshalAs(UnmanagedType.LPStr)] string directoryPath);

        [DllImport("libSFFileMonitor.I", CharSet = CharSet.Ansi, EntryPoint = "SfIsFileLocked")]
        internal static extern SfResult SfIsFileLocked([In, MarshalAs(UnmanagedType.LPStr)] string directoryPath, [In, Out] ref bool isLocked);

        /// <summary>
        /// JobFolder and FullControl both unlock, RootFolder locks, and any other value returns
        /// false without touching the directory.
        /// </summary>
        private bool SetPermissions(Permissions permissions, string directoryPath, bool guarded = false)
        {
            switch (permissions)
            {
                case Permissions.JobFolderPermissions:
                case Permissions.FullControlPermissions:
                    return this.SetFullControlPermissions(directoryPath, guarded);
                case Permissions.RootFolderPermissions:
                    return this.SetRootFolderPermissions(directoryPath, guarded);
                default:
                    return false;
            }
        }

        private bool SetRootFolderPermissions(string directoryPath, bool guarded = false)
        {
            FunctionTrace threadTrace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // An unguarded call on a directory that already has a record overwrites it, so
                // this permission is what the final guard release restores.
                if (!guarded && this._basePermissions.ContainsKey(directoryPath))
                {
                    this._basePermissions[directoryPath] = Permissions.RootFolderPermissions;
                }

                // If any live guard for this same directory (compared ignoring case) carries a
                // known permission, it reports success without any native call.
                if (this._permissionGuards.Values.Where(g => string.Equals(g.Directory, directoryPath, StringComparison.OrdinalIgnoreCase)).Any(g => g.GuardPermissions != Permissions.UnknownPermissions))
                {
                    // We can return, we are already guarded by a parent folder
                    return true;
                }

                // Lets check if we are locked or not
                var isLocked = true;
                // isLocked starts true and is overwritten when the native call succeeds.
                SfResult result = PermissionManager.SfIsFileLocked(directoryPath, ref isLocked);
                if (result != SfResult.Success)
                {
                    threadTrace.Log("Failed to get permissions for directory {1} : error{2}", directoryPath, result);
                    return false;
                }

                // Only the first guarded call records the state it found: locked becomes
                // RootFolder, unlocked becomes FullControl. Later guarded calls leave the record
                // alone, so the earliest state is the one restored.
                if (guarded && !this._basePermissions.ContainsKey(directoryPath))
                {
                    this._basePermissions[directoryPath] = isLocked ? Permissions.RootFolderPermissions : Permissions.FullControlPermissions;
                }

                // An already locked directory needs no lock call.
                if (isLocked)
                {
                    // We are already good
                    return true;
                }

                result = PermissionManager.SfLockDirectory(directoryPath);
                if (result != SfResult.Success)
                {
                    threadTrace.Log("Failed to set root permissions for directory {1} : error{2}", directoryPath, result);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                threadTrace.Except(e);
                return false;
            }
            finally
            {
                threadTrace.Exit();
            }
        }

        private bool SetFullControlPermissions(string directoryPath, bool guarded = false)
        {
            FunctionTrace threadTrace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
            try
            {
                // Same record update as the lock path, but this path has no check for existing
                // guards and always queries the native state.
                if (!guarded && this._basePermissions.ContainsKey(directoryPath))
                {
                    this._basePermissions[directoryPath] = Permissions.FullControlPermissions;
                }

                // Even if we are not aware, we open up the directory anyway to be safe
                var isLocked = true;
                SfResult result = PermissionManager.SfIsFileLocked(directoryPath, ref isLocked);
                if (result != SfResult.Success)
                {
                    threadTrace.Log("Failed to get permissions for directory {1} : error{2}", directoryPath, result);
                    return false;
                }

                if (guarded && !this._basePermissions.ContainsKey(directoryPath))
                {
                    this._basePermissions[directoryPath] = isLocked ? Permissions.RootFolderPermissions : Permissions.FullControlPermissions;
                }

                // An already unlocked directory needs no unlock call.
                if (!isLocked)
                {
                    // We are already good
                    return true;
                }

                result = PermissionManager.SfUnlockDirectory(directoryPath);
                if (result != SfResult.Success)
                {
                    threadTrace.Log("Failed to set full permissions for directory {1} : error{2}", directoryPath, result);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                threadTrace.Except(e);
                return false;
            }
            finally
            {
                threadTrace.Exit();
            }
        }

        /// <summary>
        /// Reapplies the recorded state as an unguarded call, then drops the record. It returns
        /// true whenever a record existed, whatever SetPermissions returned.
        /// </summary>
        private bool RevertPermissions(PermissionGuard guard)
        {
            Permissions permissions;
            if (!this._basePermissions.TryGetValue(guard.Directory, out permissions))
            {
                return false;
            }

            this.SetPermissions(permissions, guard.Directory);
            this._basePermissions.Remove(guard.Directory);
            return true;
        }

        public bool ReleaseGuard(string permissionGuardId)
        {
            FunctionTrace threadTrace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
            lock (this)
            {
                try
                {
                    // The id is the counter value that GuaranteeFolderPermissions stored as
                    // the guard's ObjId. An unknown id still returns true, while an id that cannot
                    // be parsed is logged and returns false.
                    long id = Convert.ToInt64(permissionGuardId);
                    PermissionGuard guard;
                    if (this._permissionGuards.TryGetValue(id, out guard))
                    {
                        // The internal overload locks the same instance again; Monitor locks are
                        // reentrant, so this thread does not block on itself.
                        this.ReleaseGuard(guard);
                    }

                    return true;
                }
                catch (Exception e)
                {
                    threadTrace.Except(e);
                }
                finally
                {
                    threadTrace.Exit();
                }
            }

            // Reached only after the parse or release threw.
            return false;
        }

        /// <summary>
        /// Reapplies the recorded state without releasing any guard or removing the record; returns
        /// false when no record exists.
        /// </summary>
        public bool RevertToInheritedPermissions(string directoryPath)
        {
            FunctionTrace threadTrace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());

            bool retVal = false;
            directoryPath = PathUtil.NormalizePath(directoryPath);
            lock (this)
            {
                Permissions permissions;
                if (this._basePermissions.TryGetValue(directoryPath, out permissions))
                {
                    retVal = this.SetPermissions(permissions, directoryPath);
                }
            }

            threadTrace.Exit();
            return retVal;
        }

        /// <summary>
        /// Applies the permission without a guard. If the directory has a record, the record is
        /// updated, which changes what a later guard release restores.
        /// </summary>
        public bool SetFolderPermissions(Permissions permissions, string directoryPath)
        {
            lock (this)
            {
                return this.SetPermissions(permissions, PathUtil.NormalizePath(directoryPath));
            }
        }

        public IDisposable GuaranteeFolderPermissions(Permissions permissions, string directoryPath, bool autoRelease = true)
        {
            FunctionTrace threadTrace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
            directoryPath = PathUtil.NormalizePath(directoryPath);
            PermissionGuard guard;
            lock (this)
            {
                // On failure the guard gets a null directory, so releasing it only removes it from
                // the map and reverts nothing.
                if (this.SetPermissions(permissions, directoryPath, true))
                {
                    guard = new PermissionGuard(directoryPath, permissions, autoRelease);
                }
                else
                {
                    guard = new PermissionGuard(null, permissions, autoRelease);
                }

                var firstTime = false;
                // Ids come from a counter, so no reference to the guard is kept beyond the guard
                // map. Ids are unique per guard object.
                long id = ++this._lastGuardId;
                guard.ObjId = id.ToString();
                // The guard is stored whether or not setting the permission succeeded.
                this._permissionGuards[id] = guard;
            }

            threadTrace.Exit();
            return guard;
        }

        internal void ReleaseGuard(PermissionGuard guard)
        {
            FunctionTrace threadTrace = FunctionTrace.Enter(MethodInfo.GetCurrentMethod());
            lock (this)
            {
                try
                {
                    var firstTime = false;
                    long id = Convert.ToInt64(guard.ObjId);
                    // Removing the guard first means the check below sees only the other guards.
                    this._permissionGuards.Remove(id);
                    if (string.IsNullOrEmpty(guard.Directory))
                    {
                        return;
                    }

                    // The comparison ignores case, so guards on differently cased forms of the
                    // path keep the permission in place.
                    if (this._permissionGuards.Any(pg => string.Equals(pg.Value.Directory, guard.Directory, StringComparison.OrdinalIgnoreCase)))
                    {
                        // We dont want to revert permissions, if we have any other guard for this folder
                        return;
                    }

                    // Fails when no record exists for the directory, for example after an earlier
                    // revert already removed it.
                    if (!this.RevertPermissions(guard))
                    {
                        threadTrace.Error("Failed to revert permissions {0}", guard);
                    }
                }
                catch (Exception e)
                {
                    threadTrace.Except(e);
                }
                finally
                {
                    threadTrace.Exit();
                }
            }
        }
    }
}
