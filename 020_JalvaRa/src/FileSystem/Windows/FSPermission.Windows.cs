using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using JalvaRa.Diagnostics;
using JalvaRa.Utils;

namespace JalvaRa.FileSystem.Windows
{
    /// <summary>
    /// Handles Windows Permissions Guarding
    /// </summary>
    internal class PermissionGuard : IDisposable
    {
        /// <summary>
        /// Is this guard disposed
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Null for the guard handed out when setting permissions failed.
        /// </summary>
        internal string Directory { get; }
        internal IList<FileSystemAccessRule> Rules { get; }
        /// <summary>
        /// Instantiates a new instance of <see cref="PermissionGuard"/>
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="rules"></param>
        public PermissionGuard(string directory, IList<FileSystemAccessRule> rules)
        {
            Directory = directory;
            Rules = rules;
            _disposed = false;
        }
        /// <inheritdoc />
        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }
        /// <inheritdoc />
        ~PermissionGuard()
        {
            DoDispose();
        }
        /// <summary>
        /// Runs at most once, either from Dispose or from the finalizer; the finalizer path takes
        /// the manager lock from the finalizer thread.
        /// </summary>
        protected virtual void DoDispose()
        {
            if (_disposed)
                return;

            // Release is a no-op for a guard that was never registered, such as the one returned
            // after a failure.
            PermissionManager.Instance.ReleaseGuard(this);

            _disposed = true;
        }
    }
    /// <summary>
    /// Tracks live guards, revert requests deferred while guards exist, and the lasting rights
    /// recorded per full directory path in _setPermissions. All public entry points take a lock on
    /// the instance.
    /// </summary>
    public class PermissionManager : IPermissionManager
    {
        private static readonly PermissionManager _instance = new PermissionManager();
        public static PermissionManager Instance
        {
            get
            {
                return _instance;
            }
        }

        private IList<PermissionGuard> _permissionGuards;
        private HashSet<string> _revertRequests;
        private IDictionary<string, FileSystemRights> _setPermissions;

        private PermissionManager()
        {
            _permissionGuards = new List<PermissionGuard>();
            _revertRequests = new HashSet<string>();
            _setPermissions = new Dictionary<string, FileSystemRights>();
        }

        /// <summary>
        /// Protecting the ACL stops inheritance but copies the inherited entries in as explicit
        /// ones, so the current effective access is kept before rules are edited.
        /// </summary>
        private void RemoveInherintance(string path)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            var di = new DirectoryInfo(path);
            var security = di.GetAccessControl(AccessControlSections.Access);
            if (!security.AreAccessRulesProtected)
            {
                security.SetAccessRuleProtection(isProtected: true, preserveInheritance: true);
                di.SetAccessControl(security);
            }

            // A new explicit change cancels any pending request to go back to inherited
            // permissions.
            if (_revertRequests.Contains(path))
            {
                _revertRequests.Remove(path);
            }

            trace.Exit();
        }

        /// <summary>
        /// The API that actually does all of the work in removing/adding permissions/access rules from the target directory
        /// when the client is guaranteed to run with an elevated admin setting. This does not attempt to fix up broken
        /// ACL configurations, rather it simply stops and returns null in those situations.
        /// 
        /// This logic won't add any new rules for FileSystemRights that did not exist in the first place. The permission that
        /// were provided is merely to modify the existing rules to include the requested rights.
        /// </summary>
        /// <param name="directoryPath">Path to directory that we want to remove/add permissions to</param>
        /// <param name="permissions">Sets of permissions to remove/add to the target directory</param>
        /// <param name="guarded">Is the permission change local with reverts or semi-permanent?</param>
        /// <returns></returns>
        private IList<FileSystemAccessRule> AddPermissions(string directoryPath, FileSystemRights permissions, bool guarded)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            var guardedRules = new List<FileSystemAccessRule>();
            try
            {
                // Paths are normalised so that the same folder always maps to the same key in
                // _setPermissions and _revertRequests.
                directoryPath = Path.GetFullPath(directoryPath);
                trace.Log("Setting folder {0} with permissions: {1}", directoryPath, permissions);

                // Inheritance must be removed first, otherwise the rules enumerated below would
                // include inherited ones that cannot be edited in place.
                RemoveInherintance(directoryPath);

                var directorySecurity = new DirectorySecurity(directoryPath, AccessControlSections.Access);

                var directoryRules = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: true, targetType: typeof(NTAccount));
                foreach (FileSystemAccessRule rule in directoryRules)
                {
                    // noop on SYSTEM since that seems to be the other common account and SYSTEM is special.
                    if (rule.IdentityReference.Value != @"NT AUTHORITY\SYSTEM")
                    {
                        try
                        {
                            // A lasting change always replaces the recorded rights for the
                            // directory with exactly the requested set.
                            if (!guarded)
                            {
                                // If not scoped just blindly overwrite the known permissions, the scoped guard, is
                                // only going to bool | permission.
                                _setPermissions[directoryPath] = permissions;
                            }

                            // For a guarded call on a directory with no recorded rights, the first
                            // rule's existing rights become the baseline that reverts preserve.
                            if (!_setPermissions.ContainsKey(directoryPath))
                            {
                                // When we restore the original directory permissions, we are going to leverage this
                                // as a filter of changes to the main directory entry.
                                _setPermissions[directoryPath] = rule.FileSystemRights;
                            }

                            // Guarded calls add to the recorded rights; for example, recorded
                            // ReadData plus requested WriteData gives ReadData | WriteData, while
                            // a lasting call uses the requested set alone.
                            FileSystemRights combined = permissions;
                            if (guarded)
                                combined = combined | _setPermissions[directoryPath];

                            FileSystemAccessRule baseRule = new FileSystemAccessRule(
                                   rule.IdentityReference,
                                   combined,
                                   InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                   PropagationFlags.None,
                                   AccessControlType.Allow);

                            // The rule is only rewritten when the rights actually change, which
                            // avoids needless ACL churn.
                            if (combined != rule.FileSystemRights)
                                directorySecurity.SetAccessRule(baseRule);

                            // The guard remembers only the requested rights, so a revert subtracts
                            // what this call added and not the baseline.
                            FileSystemAccessRule guardedRule = new FileSystemAccessRule(
                                   rule.IdentityReference,
                                   permissions,
                                   InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                   PropagationFlags.None,
                                   AccessControlType.Allow);

                            guardedRules.Add(guardedRule);
                        }
                        catch (Exception e)
                        {
                            // A failure on one identity is logged and skipped; the remaining
                            // identities are still processed and the ACL is still written.
                            trace.Error("Exception for AccessRule => ignore - IdentityReference: {0} AccessControlType: {1} FileSystemRights: {2}  ",
                                rule.IdentityReference.Value, rule.AccessControlType, rule.FileSystemRights);
                            trace.Except(e);
                        }
                    }
                }
                // All rule edits are applied in a single write of the security descriptor.
                var directoryInfo = new DirectoryInfo(directoryPath);
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception e)
            {
                trace.Error("There was an exception while to trying to modify permissions of {0}.", directoryPath);
                trace.Except(e);
                trace.Exit();
                return null;
            }
            trace.Exit();
            return guardedRules;
        }

        /// <summary>
        /// Used by PermissionGuard.Dispose, which will attempt to remove all guarded permissions, keeping those still held
        /// by other guards and those recorded in _setPermissions
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        private void RevertRulePermissions(string directoryPath, IList<FileSystemAccessRule> rules)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());

            try
            {
                directoryPath = Path.GetFullPath(directoryPath);
                var directorySecurity = new DirectorySecurity(directoryPath, AccessControlSections.Access);
                var directoryRules = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: true, targetType: typeof(NTAccount));
                foreach (FileSystemAccessRule rule in directoryRules)
                {
                    foreach (FileSystemAccessRule removeRule in rules)
                    {
                        if (RuleEquals(rule, removeRule))
                        {
                            // final starts as the rights this guard added and is reduced to the
                            // rights no one else needs.
                            FileSystemRights final = removeRule.FileSystemRights;

                            // Loop through last set of permissions and figure out then remove the "negation" aka the reverse permission off the directory
                            // when we are reverting
                            foreach (FileSystemAccessRule revertRule in _permissionGuards.SelectMany(guard => guard.Rules))
                            {
                                if (RuleEquals(revertRule, removeRule))
                                {
                                    final &= ~revertRule.FileSystemRights;
                                }
                            }

                            // Global overriding permissions from JFP or RFP -> (FullControl)
                            if (_setPermissions.ContainsKey(directoryPath))
                                final &= ~_setPermissions[directoryPath];

                            // Again we dont' want to actually remove the access rules, but rather negate that particular permission
                            // so that it will override anything that was previously set by inheritance.
                            if (final != 0)
                            {
                                // The rule is rewritten to its current rights minus those being
                                // dropped; for example, current rights Read | Write with Read still
                                // needed elsewhere gives final = Write and a new rule of Read.
                                FileSystemRights remaining = rule.FileSystemRights & ~final;
                                if (remaining == 0)
                                {
                                    directorySecurity.RemoveAccessRuleSpecific(rule);
                                }
                                else
                                {
                                    FileSystemAccessRule passThru = new FileSystemAccessRule(
                                           removeRule.IdentityReference,
                                           remaining,
                                           removeRule.InheritanceFlags,
                                           removeRule.PropagationFlags,
                                           removeRule.AccessControlType);

                                    directorySecurity.SetAccessRule(passThru);
                                }
                            }
                        }
                    }
                }

                var directoryInfo = new DirectoryInfo(directoryPath);
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception e)
            {
                trace.Error("There was an exception while to trying to remove access rules from {0}.", directoryPath);
                trace.Except(e);
                trace.Exit();
            }
        }

        /// <summary>
        /// Guarantees that the directory will have groups={Everyone,...} with read-only permissions
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public IList<FileSystemAccessRule> AddRootFolderPermissions(string directoryPath, bool guarded = false)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Verbose);

            var permissions = (
                FileSystemRights.ReadData |
                FileSystemRights.ReadExtendedAttributes |
                FileSystemRights.ExecuteFile |
                FileSystemRights.ReadAttributes |
                FileSystemRights.ReadPermissions |
                FileSystemRights.ChangePermissions |
                FileSystemRights.TakeOwnership);

            trace.Log("Making folder {0} read only with permissions: {1}", directoryPath, permissions);
            trace.Exit();
            return AddPermissions(directoryPath, permissions, guarded);
        }

        /// <summary>
        /// Guarantees that the directory will have groups={Everyone,...} with modify permissions
        /// Writes, Read extended attributes, Write extended attributes, Execute File,
        /// Delete Subdirectories And Files / Read Attributes / Write Attributes / Synchronize / ReadAndExecute
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
         public IList<FileSystemAccessRule> AddJobFolderPermissions(string directoryPath, bool guarded = false)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Verbose);

            var permissions = (
                FileSystemRights.ReadData |
                FileSystemRights.WriteData |
                FileSystemRights.AppendData |
                FileSystemRights.ReadExtendedAttributes |
                FileSystemRights.WriteExtendedAttributes |
                FileSystemRights.ExecuteFile |
                FileSystemRights.DeleteSubdirectoriesAndFiles |
                FileSystemRights.ReadAttributes |
                FileSystemRights.WriteAttributes |
                FileSystemRights.ReadPermissions |
                FileSystemRights.ChangePermissions |
                FileSystemRights.TakeOwnership);

            trace.Log("Setting folder {0} with job folder permissions: {1}", directoryPath, permissions);
            trace.Exit();
            return AddPermissions(directoryPath, permissions, guarded);
        }
        /// <summary>
        /// Guarantees that the directory will have groups={Everyone,...} with FullControl permissions
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public IList<FileSystemAccessRule> AddFullControlPermissions(string directoryPath, bool guarded = false)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod(), FunctionTraceLevel.Verbose);
            trace.Log("Setting folder {0} with FullControl permission: {1}", directoryPath, FileSystemRights.FullControl);
            trace.Exit();
            return AddPermissions(directoryPath, FileSystemRights.FullControl, guarded);
        }
        /// <summary>
        /// Reverts directory permissions to those inherited from the parent folder and clears out the directory _setPermissions state variable
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public bool RevertToInheritedPermissions(string directoryPath)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            lock (this) 
            {
                // While a guard holds this folder, reverting now would undo the guard, so the
                // request is queued and ReleaseGuard performs it once the last guard on the folder
                // goes.
                if (_permissionGuards.Any(e => string.Equals(Path.GetFullPath(directoryPath), Path.GetFullPath(e.Directory))))
                {
                    trace.Log("Folder {0} is currently under a file permission guard, revert will happen when the guard is released.", directoryPath);
                    _revertRequests.Add(Path.GetFullPath(directoryPath));
                    return true;
                }

                try
                {
                    directoryPath = Path.GetFullPath(directoryPath);
                    trace.Log("Folder {0} will now use inherited permissions.", directoryPath);
                    var directoryInfo = new DirectoryInfo(directoryPath);
                    var directorySecurity = directoryInfo.GetAccessControl(AccessControlSections.Access);
                    // An unprotected ACL already inherits, so nothing is changed in that case.
                    if (directorySecurity.AreAccessRulesProtected)
                    {
                        directorySecurity.SetAccessRuleProtection(isProtected: false, preserveInheritance: true);
                        directoryInfo.SetAccessControl(directorySecurity);

                        // The ACL is read again after inheritance is restored, so the inherited
                        // entries can be told apart from the explicit ones to remove.
                        directorySecurity = directoryInfo.GetAccessControl(AccessControlSections.Access);
                        var directoryRules = directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: true, targetType: typeof(NTAccount));
                        foreach (FileSystemAccessRule rule in directoryRules)
                        {
                            if (!rule.IsInherited)
                            {
                                try
                                {
                                    directorySecurity.RemoveAccessRule(rule);
                                    // Clearing the recorded rights means later guard reverts no
                                    // longer preserve a lasting grant on this folder.
                                    if (_setPermissions.ContainsKey(directoryPath))
                                    {
                                        _setPermissions.Remove(directoryPath);
                                    }
                                }
                                catch (Exception e)
                                {
                                    trace.Error("Exception for AccessRule => ignore - IdentityReference: {0} AccessControlType: {1} FileSystemRights: {2}  ",
                                        rule.IdentityReference.Value, rule.AccessControlType, rule.FileSystemRights);
                                    trace.Except(e);
                                }
                            }
                        }

                        directoryInfo.SetAccessControl(directorySecurity);
                    }
                }
                catch (Exception e)
                {
                    trace.Error("There was an exception while to trying to make use inherited permissions.");
                    trace.Except(e);
                    trace.Exit();
                    return false;
                }
            }

            // Note, this function might have been called while deleting the directory.
            trace.Exit();
            return true;
        }

        #region IPermissionManager
        /// <summary>
        /// Sets the supplied <see cref="Permissions"/> on a directory <br/>
        /// Allows to change permissions for a long running operation
        /// </summary>
        /// <param name="permissions"></param>
        /// <param name="directoryPath">The directory path to set the <param name="permissions">permissions</param></param>
        /// <returns></returns>
        public bool SetFolderPermissions(Permissions permissions, string directoryPath)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            lock (this)
            {
                try
                {
                    bool result = false;
                    switch (permissions)
                    {
                        case Permissions.FullControlPermissions:
                            result = AddFullControlPermissions(directoryPath) != null;
                            break;
                        case Permissions.JobFolderPermissions:
                            result = AddJobFolderPermissions(directoryPath) != null;
                            break;
                        case Permissions.RootFolderPermissions:
                            result = AddRootFolderPermissions(directoryPath) != null;
                            break;
                    }

                    if (!result)
                    {
                        trace.Error("Failed to set permissions {0} on folder {1}", permissions.ToString(), directoryPath);
                    }
                    return result;
                }
                finally
                {
                    trace.Exit();
                }
            }
        }

        /// <summary>
        /// Guarantees <see cref="Permissions"/> on a directory <br/>
        /// Allows to hold permissions until control leaves scope
        /// </summary>
        /// <param name="directoryPath">The directory path to set the <param name="permissions">permissions</param></param>
        /// <param name="permissions"></param>
        /// <param name="autoRelease">In <b>RAII<b/> style permssions guarding, this object will auto-release afer control leaves scope</param>
        /// <returns>Guard object. Auto released</returns>
        public IDisposable GuaranteeFolderPermissions(Permissions permissions, string directoryPath, bool autoRelease = true)
        {
            var trace = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            lock (this)
            {
                try
                {
                    IList<FileSystemAccessRule> rules = null;
                    switch (permissions)
                    {
                        case Permissions.FullControlPermissions:
                            rules = AddFullControlPermissions(directoryPath, true);
                            break;
                        case Permissions.JobFolderPermissions:
                            rules = AddJobFolderPermissions(directoryPath, true);
                            break;
                        case Permissions.RootFolderPermissions:
                            rules = AddRootFolderPermissions(directoryPath, true);
                            break;
                    }

                    if (rules == null)
                    {
                        trace.Error("Failed to guarauntee permissions {0} on folder {1}", permissions.ToString(), directoryPath);
                        // This guard is not registered, so disposing it does nothing.
                        return new PermissionGuard(null, null);
                    }

                    PermissionGuard guard = new PermissionGuard(directoryPath, rules);
                    _permissionGuards.Add(guard);
                    return guard;
                }
                finally
                {
                    trace.Exit();
                }
            }
        }

        /// <summary>
        /// The lock is re-entrant, so the deferred RevertToInheritedPermissions call below can take
        /// it again on the same thread.
        /// </summary>
        internal void ReleaseGuard(PermissionGuard guard)
        {
            lock (this)
            {
                // A guard released twice, or one that was never registered, is ignored.
                if (!_permissionGuards.Contains(guard))
                {
                    return;
                }

                // The guard is removed before reverting, so its own rights are not counted as
                // still held.
                _permissionGuards.Remove(guard);
                RevertRulePermissions(guard.Directory, guard.Rules);
                
                // guard.Directory holds the caller's path as given, while _revertRequests holds
                // full paths, so the path is normalised before the lookup.
                var directory = Path.GetFullPath(guard.Directory);
                // If this is the last permission being removed, ask if we have a revert request, if so, respect it.
                if (_permissionGuards.Any(pg => pg.Directory.Equals(directory)) == false)
                {
                    if (_revertRequests.Contains(directory))
                    {
                        RevertToInheritedPermissions(directory);
                        _revertRequests.Remove(directory);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// We need to act upon rules which are equal by "value", but whose references may not necessarily match. return
        /// whether or not lhs equals rhs
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        private bool RuleEquals(FileSystemAccessRule lhs, FileSystemAccessRule rhs)
        {
            // If they are both null, we consider them to be equal.
            if (lhs == null && rhs == null)
            { return true; }

            return (lhs != null && rhs != null
                && lhs.IdentityReference == rhs.IdentityReference
                && lhs.PropagationFlags == rhs.PropagationFlags
                && lhs.InheritanceFlags == rhs.InheritanceFlags
                && lhs.IsInherited == rhs.IsInherited
                && lhs.AccessControlType == rhs.AccessControlType);
        }
    }
}
