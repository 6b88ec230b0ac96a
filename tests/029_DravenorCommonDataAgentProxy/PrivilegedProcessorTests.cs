/*
 * Exercises the privileged processors the agent host runs for a user, each against a throwaway
 * user hive identified by its SID. A processor is built from that SID and name-value setting
 * pairs, and ProcessEntitySetting applies the named setting. It returns false when the name is
 * unknown or unassigned, or when the hive lacks the keys it needs. It throws a SecurityFault when
 * a registry request goes beyond what was assigned or kiosk mode is off. Tests read the hive back
 * to check values written, rewritten or removed. They cover environmental, registry-value,
 * system-utility and kiosk processors, reverting from agent history, and the host proxy service
 * applying rows by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using Dravenor.Agent.Host.Controllers.Services;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Faults;
using Dravenor.Vuem.Agent.History.Controllers;
using Dravenor.Vuem.Common.Libraries;
using Xunit;
using Env = Dravenor.Vuem.Common.Libraries.VUEMEnvironmentalSetting;
using U = Dravenor.Agents.Configuration.VuemConstants.SystemUtilitiesSettings;

namespace Tests.AgentProxy029
{
    /// <summary>
    /// Sharing a collection with the group-policy store tests keeps the two classes from running in
    /// parallel.
    /// </summary>
    [Collection("AgentProxy029")]
    public class PrivilegedProcessorTests
    {
        /// <summary>
        /// The policy key the registry-editing pair writes into: the explorer policy path plus one
        /// subkey.
        /// </summary>
        private const string SystemPolicies = Env.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING + "\\" + Env.SUBKEY_POLICY_SYSTEM_CTRL_ALT_DEL_OPTIONS;

        private static void CreateExplorerKeys(TestHive hive)
        {
            // Environmental settings are applied only when both explorer keys exist; the last
            // environmental test shows false without them.
            hive.Create(Env.REGISTRYPATH_USER_EXPLORER_SETTING).Close();
            hive.Create(Env.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING).Close();
        }

        [Fact]
        public void RegistryEditingSettingPairWritesToolsLevelIntoUserHive()
        {
            using (var hive = new TestHive())
            {
                CreateExplorerKeys(hive);

                // With both flags at 1, the tools value is written as 2.
                Assert.True(new EnvironmentalProcessor(hive.Sid, (Env.VUEM_ENV_DISABLE_REGISTRY_EDITING, "1"), (Env.KEYNAME_DISABLE_REGISTRY_EDITOR, "1"))
                    .ProcessEntitySetting(Env.KEYNAME_DISABLE_REGISTRY_EDITOR));
                Assert.Equal(2, hive.Read(SystemPolicies, Env.KEYNAME_DISABLE_REGISTRY_TOOLS));

                // Setting only the editor flag to 0 gives 1. This call names the other setting of
                // the pair, so either name applies the combined value.
                Assert.True(new EnvironmentalProcessor(hive.Sid, (Env.VUEM_ENV_DISABLE_REGISTRY_EDITING, "1"), (Env.KEYNAME_DISABLE_REGISTRY_EDITOR, "0"))
                    .ProcessEntitySetting(Env.VUEM_ENV_DISABLE_REGISTRY_EDITING));
                Assert.Equal(1, hive.Read(SystemPolicies, Env.KEYNAME_DISABLE_REGISTRY_TOOLS));
            }
        }

        [Fact]
        public void DisallowedControlPanelListIsRebuiltFromScratch()
        {
            using (var hive = new TestHive())
            {
                CreateExplorerKeys(hive);
                // The disallowed list sits one subkey deeper, with one numbered value per entry
                // starting at 1.
                var list = Env.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING + "\\" + Env.SUBKEY_EXPLORER_POLICIES + "\\" + Env.SUBKEY_POLICY_DISALLOWCPL;

                // The first write gives values 1, 2 and 3 for the three entries.
                Assert.True(new EnvironmentalProcessor(hive.Sid, (Env.VUEM_ENV_DISALLOW_CPL_OpCode, "1"), (Env.VUEM_ENV_DISALLOW_CPL, "a.cpl;b.cpl;c.cpl"))
                    .ProcessEntitySetting(Env.VUEM_ENV_DISALLOW_CPL));
                Assert.True(new EnvironmentalProcessor(hive.Sid, (Env.VUEM_ENV_DISALLOW_CPL_OpCode, "1"), (Env.VUEM_ENV_DISALLOW_CPL, "x.cpl"))
                    .ProcessEntitySetting(Env.VUEM_ENV_DISALLOW_CPL_OpCode));

                // After the second write only x.cpl remains, at 1, and value 2 is gone. The old
                // list was cleared, not overwritten entry by entry.
                Assert.Equal("x.cpl", hive.Read(list, "1"));
                Assert.Null(hive.Read(list, "2"));
            }
        }

        [Fact]
        public void EnvironmentalSettingIsNotAppliedWithoutHivePolicyKeysOrKnownName()
        {
            using (var hive = new TestHive())
            {
                var setting = (Env.VUEM_ENV_HIDE_FIND, "1");
                // The hive has no key at all yet, so nothing can be applied.
                Assert.False(new EnvironmentalProcessor(hive.Sid, setting).ProcessEntitySetting(Env.VUEM_ENV_HIDE_FIND));

                // Create with no path makes only the hive root. The policy keys are still missing,
                // so nothing is written.
                hive.Create().Close();
                Assert.False(new EnvironmentalProcessor(hive.Sid, setting).ProcessEntitySetting(Env.VUEM_ENV_HIDE_FIND));
                Assert.Null(hive.Read(Env.REGISTRYPATH_USER_EXPLORER_POLICY_SETTING + "\\" + Env.SUBKEY_POLICY_SYSTEM, Env.KEYNAME_HIDE_FIND));

                CreateExplorerKeys(hive);
                // An unknown setting name returns false even with the keys in place.
                Assert.False(new EnvironmentalProcessor(hive.Sid, ("NotASetting", "1")).ProcessEntitySetting("NotASetting"));
                // A known name that is not among this processor's settings also returns false.
                Assert.False(new EnvironmentalProcessor(hive.Sid, setting).ProcessEntitySetting("NotAssigned"));
            }
        }

        /// <summary>
        /// TargetValue is the largest DWORD. A REG_DWORD reads back as a signed int, hence -1 in
        /// the assertions. IdRegValue 7 is the id treated as assigned.
        /// </summary>
        private static VUEMUserAssignedRegValue PolicyValue(string path = @"Software\Policies\Test029\Sub", string name = "Level") =>
            new VUEMUserAssignedRegValue { IdRegValue = 7, Name = "Level", TargetPath = path, TargetName = name, TargetType = "REG_DWORD", TargetValue = "4294967295" };

        [Fact]
        public void AssignedPolicyValueIsWrittenAndRemovedInUserHive()
        {
            using (var hive = new TestHive())
            {
                hive.Create(@"Software\Policies").Close();
                // The processor is built with the assigned value, and each call must name a
                // matching one.
                var processor = new RegistryValueProcessor(hive.Sid, PolicyValue());

                Assert.True(processor.ProcessEntitySetting(PolicyValue(), "group", PrivilegedRegistryAction.Apply));
                // 4294967295 written as REG_DWORD reads back as -1.
                Assert.Equal(-1, hive.Read(@"Software\Policies\Test029\Sub", "Level"));

                Assert.True(processor.ProcessEntitySetting(PolicyValue(), "group", PrivilegedRegistryAction.Remove));
                Assert.Null(hive.Read(@"Software\Policies\Test029\Sub", "Level"));
                // Remove also deletes the Sub key once it is left empty.
                Assert.Null(Microsoft.Win32.Registry.Users.OpenSubKey(hive.Sid + @"\Software\Policies\Test029\Sub"));
            }
        }

        [Fact]
        public void RegistryValueOutsideAssignmentPolicyRootsOrRenamedIsRefused()
        {
            using (var hive = new TestHive())
            {
                hive.Create(@"Software\Policies").Close();
                var unassigned = PolicyValue();
                // Same target but a different id, so it counts as unassigned.
                unassigned.IdRegValue = 8;

                // Three refusals, each a SecurityFault: an unassigned id, a path outside
                // Software\Policies, and a target name different from the assigned one.
                Assert.Throws<FaultException<SecurityFault>>(() => new RegistryValueProcessor(hive.Sid, PolicyValue()).ProcessEntitySetting(unassigned, "group", PrivilegedRegistryAction.Apply));
                Assert.Throws<FaultException<SecurityFault>>(() => new RegistryValueProcessor(hive.Sid, PolicyValue(@"Software\Classes\Test029")).ProcessEntitySetting(PolicyValue(@"Software\Classes\Test029"), "group", PrivilegedRegistryAction.Apply));
                Assert.Throws<FaultException<SecurityFault>>(() => new RegistryValueProcessor(hive.Sid, PolicyValue()).ProcessEntitySetting(PolicyValue(name: "Other"), "group", PrivilegedRegistryAction.Apply));
                // None of the refused calls left a key behind.
                Assert.Null(Microsoft.Win32.Registry.Users.OpenSubKey(hive.Sid + @"\Software\Policies\Test029"));
            }
        }

        // The agent keeps its history under its own HKCU, which the host sees as HKU\<sid>; the
        // key the real agent-side controller writes is carried over to the test hive as it is.
        [Fact]
        public void RevertOfValueOnlyInAgentHistoryRemovesItFromUserHive()
        {
            using (var hive = new TestHive())
            {
                var agentSettings = new AgentSettings(new ListLogger());
                // Keeps the real history root so the copy can be laid out in the test hive where
                // the processor looks for it.
                var root = agentSettings.AgentValues.TasksExecCacheLocation;
                // Sends the agent's writes to a scratch key under the current user, unique to this
                // SID.
                var agentRoot = agentSettings.AgentValues.TasksExecCacheLocation = @"Software\Tests029_" + hive.Sid;
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(agentRoot).Close();
                // Records the policy value as registry task history for this SID.
                Assert.True(new VuemAgentHistoryController(new ListLogger(), agentSettings).SetTaskHistory(VuemAgentTaskType.RegistryData, hive.Sid, new List<VUEMUserAssignedRegValue> { PolicyValue() }));
                // The written values are copied one by one into the test hive under the real
                // history root.
                using (var written = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(agentRoot + @"\RegistryData\" + hive.Sid))
                using (var history = hive.Create(root + @"\RegistryData\" + hive.Sid))
                    foreach (var name in written.GetValueNames()) history.SetValue(name, written.GetValue(name));
                // Removing the scratch key leaves the test hive as the only place holding this
                // history.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(agentRoot);
                // The value the revert has to remove.
                using (var key = hive.Create(@"Software\Policies\Test029\Sub")) key.SetValue("Level", -1);

                // The processor has no assigned values, so it must rely on the history alone to
                // find what to remove.
                Assert.True(new RegistryValueProcessor(hive.Sid).ProcessEntitySetting(PolicyValue(), hive.Sid, PrivilegedRegistryAction.Revert));
                Assert.Null(hive.Read(@"Software\Policies\Test029\Sub", "Level"));
            }
        }

        [Fact]
        public void AllowedProcessListIsWrittenUnlessTheUserIsExempt()
        {
            using (var hive = new TestHive())
            {
                hive.Create(@"Software\Policies").Close();
                // Allowed-process entries are numbered from 8 here: app1.exe at 8 and app2.exe at
                // 9.
                const string list = @"Software\Policies\Windows\EnableSystemLogon";

                Assert.True(new SystemUtilitiesProcessor(hive.Sid, (U.ProcessManagementWhiteListingEnabled, "1"), (U.ProcessManagementWhiteListedProcessesExLocalAdmins, "0"),
                        (U.ProcessManagementWhiteListedProcessesExSpecifiedGroups, "0"), (U.ProcessManagementWhiteListedProcessesSpecifiedGroupsList, ""), (U.ProcessManagementWhiteListedProcesses, "app1.exe;app2.exe"))
                    .ProcessEntitySetting(U.ProcessManagementWhiteListingEnabled));
                // The enable flag is written as 1 in the Windows policy key.
                Assert.Equal(1, hive.Read(@"Software\Policies\Windows", "EnableSystemLogon"));
                Assert.Equal("app1.exe", hive.Read(list, "8"));
                Assert.Equal("app2.exe", hive.Read(list, "9"));

                // Putting the current identity's name in the exempt group list makes this user
                // exempt.
                var user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                Assert.True(new SystemUtilitiesProcessor(hive.Sid, (U.ProcessManagementWhiteListingEnabled, "1"), (U.ProcessManagementWhiteListedProcessesExLocalAdmins, "0"),
                        (U.ProcessManagementWhiteListedProcessesExSpecifiedGroups, "1"), (U.ProcessManagementWhiteListedProcessesSpecifiedGroupsList, "other;" + user), (U.ProcessManagementWhiteListedProcesses, "app1.exe"))
                    .ProcessEntitySetting(U.ProcessManagementWhiteListedProcessesSpecifiedGroupsList));
                // For an exempt user the flag becomes 0 and the list key is removed entirely.
                Assert.Equal(0, hive.Read(@"Software\Policies\Windows", "EnableSystemLogon"));
                Assert.Null(Microsoft.Win32.Registry.Users.OpenSubKey(hive.Sid + "\\" + list));
            }
        }

        // The host's proxy service as the tray agent calls it: 045 sends the name of each changed
        // setting, and the host runs the processor on its repository's rows, which have no Path.
        private sealed class HostProxyService : AgentProxyService
        {
            private readonly string _sid;
            public HostProxyService(AgentServiceSettings settings, string sid) : base(new ListLogger(), settings) { _sid = sid; }
            /// <summary>
            /// Swaps the processor the service would make for a Windows identity with one bound to
            /// the test hive's SID; the identity is ignored.
            /// </summary>
            protected override AgentSystemUtilitiesProcessor CreateSystemUtilitiesProcessor(WindowsIdentity user) => new SystemUtilitiesProcessor(_sid);
        }

        [Fact]
        public void BlockedProcessListSentByNameIsAppliedByTheHostAsProcessManagementReadsIt()
        {
            using (var hive = new TestHive())
            {
                hive.Create(@"Software\Policies").Close();
                // Five rows: the enable flag, both exemption flags off, an empty group list and
                // two blocked processes.
                var rows = new[] { (U.ProcessManagementBlackListingEnabled, "1"), (U.ProcessManagementBlackListedProcessesExLocalAdmins, "0"), (U.ProcessManagementBlackListedProcessesExSpecifiedGroups, "0"),
                    (U.ProcessManagementBlackListedProcessesSpecifiedGroupsList, ""), (U.ProcessManagementBlackListedProcesses, "game.exe;chat.exe") }
                    .Select(s => new VUEMSystemUtilitiesSetting { Name = s.Item1, Value = s.Item2 }).ToList();
                var settings = new AgentServiceSettings(new ListLogger());
                // The fake client returns these rows, and the refresh loads them into the
                // repository the service reads.
                settings.InitializeDataRepository(new FakeOf<IAgentBrokerHostDataProvider>(new Dictionary<string, Func<object[], object>> { ["GetVuemSystemUtilitiesSettings"] = a => rows }).Object);
                settings.DataRepository.RefreshSystemUtilitiesSettings();
                // ProcessManagement parses the same rows, which gives the blocked list compared at
                // the end.
                settings.ProcessManagement.ProcessFromRawValues(rows);

                foreach (var row in rows)
                    Assert.True(new HostProxyService(settings, hive.Sid).ProcessSystemUtilitiesSetting(row.Name));
                // The flag is stored under DisableTaskMgr as 1, and the list goes into a subkey of
                // the same name.
                Assert.Equal(1, hive.Read(@"Software\Policies\Windows", "DisableTaskMgr"));
                // Values 1 and 2 must match the split list in order: game.exe, then chat.exe.
                Assert.Equal(settings.ProcessManagement.ProcessesManagementBlackListedProcesses.Split(';'),
                    new[] { "1", "2" }.Select(n => hive.Read(@"Software\Policies\Windows\DisableTaskMgr", n)));
            }
        }

        [Fact]
        public void KioskActionsAreRefusedWhileKioskModeIsOff()
        {
            using (var hive = new TestHive())
            {
                // With Enabled set to 0, even a known kiosk action throws a SecurityFault.
                Assert.Throws<FaultException<SecurityFault>>(() => new KioskProcessor(hive.Sid, ("Enabled", "0")).ProcessEntitySetting(TransformerPolicyAction.DisableHotKeys));
            }
        }
    }
}
