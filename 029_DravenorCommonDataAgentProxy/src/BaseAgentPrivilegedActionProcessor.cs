using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Faults;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Agent.History.Controllers;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;

namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// Shared ground of the privileged processors: the host service runs them for a session user
    /// and they write into that user's hive (HKEY_USERS\sid). CurrentSettings holds the settings
    /// the host knows to be assigned; the processors refuse or skip what is not in it.
    /// </summary>
    public abstract class BaseAgentPrivilegedActionProcessor<T> : IAgentPrivilegedActionProcessor
    {
        /// <summary>
        /// The user policies root (HKCU\Software\Policies).
        /// </summary>
        protected const string PoliciesFullPath = @"Software\Policies";

        /// <summary>
        /// The user-side system policies root (HKCU\Software\Microsoft\Windows\CurrentVersion\Policies).
        /// </summary>
        protected const string UserDevicesFullPath = @"Software\Microsoft\Windows\CurrentVersion\Policies";

        protected BaseAgentPrivilegedActionProcessor(ILogger logger, IAgentServiceSettings agentServiceSettings, WindowsIdentity userIdentity)
        {
            Logger = logger;
            Settings = agentServiceSettings;
            UserIdentity = userIdentity;
            HistoryController = new VuemAgentServiceHistoryController(logger, agentServiceSettings);
            CurrentSettings = new List<T>();
        }

        protected ILogger Logger { get; }

        protected IAgentServiceSettings Settings { get; }

        protected WindowsIdentity UserIdentity { get; }

        protected VuemAgentServiceHistoryController HistoryController { get; }

        /// <summary>
        /// The settings assigned to the user, set by the caller from the host's data repository.
        /// </summary>
        public IList<T> CurrentSettings { get; set; }

        protected string TypeName => GetType().Name;

        protected virtual string UserStringSid => UserIdentity.User.Value;

        /// <summary>
        /// A new writable handle on the user's hive on each read, or null when the hive is not loaded.
        /// </summary>
        protected RegistryKey UserRootRegistryKey => Registry.Users.OpenSubKey(UserStringSid, true);

        protected bool IsUserAdmin => new WindowsPrincipal(UserIdentity).IsInRole(WindowsBuiltInRole.Administrator);

        /// <summary>
        /// True when the account is the user itself (SID or name) or a group the user belongs to.
        /// </summary>
        protected bool IsMember(string account)
        {
            if (string.IsNullOrEmpty(account)) return false;
            try
            {
                if (UserSidHelper.IsInSidFormat(account))
                {
                    return string.Equals(account, UserStringSid, StringComparison.OrdinalIgnoreCase)
                           || new WindowsPrincipal(UserIdentity).IsInRole(new SecurityIdentifier(account));
                }

                return string.Equals(account, UserIdentity.Name, StringComparison.OrdinalIgnoreCase)
                       || new WindowsPrincipal(UserIdentity).IsInRole(account);
            }
            catch (Exception ex)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $"Cannot check membership of {account}: {ex.Message}");
                return false;
            }
        }

        protected FaultException<SecurityFault> CreateAccessDeniedFault(string details)
        {
            Logger.AddWarning(MiscUtils.GetCodePath(TypeName), details);
            return new FaultException<SecurityFault>(new SecurityFault { Issue = "Access denied", Details = details }, new FaultReason(details ?? string.Empty));
        }

        protected void CreateRegistrySubKeyIfNotExists(RegistryKey key, string subKey)
        {
            using (var existing = key.OpenSubKey(subKey))
            {
                if (existing != null) return;
            }
            key.CreateSubKey(subKey)?.Close();
        }

        protected void DeleteRegistryValueIfExists(RegistryKey key, string valueName)
        {
            if (key.GetValue(valueName) != null) key.DeleteValue(valueName, false);
        }

        protected void DeleteRegistrySubKeyIfExists(RegistryKey key, string subKey)
        {
            using (var existing = key.OpenSubKey(subKey))
            {
                if (existing == null) return;
            }
            key.DeleteSubKeyTree(subKey);
        }

        /// <summary>
        /// Writes a DWORD under the user's hive, creating the key path as needed.
        /// </summary>
        protected void SetUserPolicyDwordValue(string keyPath, string valueName, uint value)
        {
            using (var rootKey = UserRootRegistryKey)
            {
                if (rootKey == null) throw new InvalidOperationException($"The registry hive of {UserStringSid} is not loaded.");
                using (var key = rootKey.CreateSubKey(keyPath))
                {
                    key.SetValue(valueName, unchecked((int)value), RegistryValueKind.DWord);
                }
            }
        }

        public virtual bool ProcessEntitySetting(string settingName)
        {
            throw new NotSupportedException($"{TypeName} does not process settings by name.");
        }

        public virtual bool ProcessEntitySetting(uint settingValue)
        {
            throw new NotSupportedException($"{TypeName} does not process settings by value.");
        }

        public virtual bool ProcessEntitySetting(TransformerPolicyAction policyAction)
        {
            throw new NotSupportedException($"{TypeName} does not process transformer policy actions.");
        }

        public virtual bool ProcessEntitySetting(T setting, string assignedUserId, PrivilegedRegistryAction action)
        {
            throw new NotSupportedException($"{TypeName} does not process assigned settings.");
        }
    }
}
