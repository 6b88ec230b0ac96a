/*
 * Applies the UPM configuration settings from the agent's data repository to values and subkeys
 * under one HKLM key, and maps SMB network drives for stored credentials.
 * ExecuteEntityPolicySettings takes the filtered current settings, and for each one that
 * PreviousSettings does not contain it opens the target key, creates a child key when missing, and
 * dispatches on the setting's name. A single setting becomes one DWORD value; a paired or grouped
 * setting runs a helper that re-reads all of its inputs from CurrentSettings and writes or deletes
 * a value, a set of values or a whole subkey. Local flags keep each helper to one run per pass
 * even when several of its settings changed, and settings that are unknown or that throw are
 * removed from AppliedSettings. The credentialed-drives setting also runs ApplyCredentialedDrives,
 * which keeps the shared EstablishedSmbConnections map and a persisted multi-string list of paths
 * in step with the stored credentials.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Agent.Libraries.Policies.Controllers.AgentHost
{
    public partial class VuemObrotroUpmConfigurationController : VuemMachinePoliciesController<VUEMUPMConfigurationSetting>
    {
        /// <summary>
        /// Hands the logger and service settings to the base controller, then tags this instance
        /// with its entity and task type; the methods below reach the repository, the debug-mode
        /// flag and the shared SMB connection map through AgentServiceSettings.
        /// </summary>
        public VuemObrotroUpmConfigurationController(Dravenor.Utilities.Common.ILogger logger, IAgentServiceSettings agentServiceSettings) : base(logger, agentServiceSettings)
        {
            this.Entity = VuemEntityType.VUEMUPMConfigurationSettings;
            this.TaskType = VuemAgentTaskType.ObrotroUpmScheduledTask;
        }

        /// <summary>
        /// Runs one pass over the UPM settings. It returns false when the target HKLM key is
        /// missing or when any changed setting threw while being written; unknown setting names do
        /// not change the result. As side effects it sets SettingUpdated when at least one setting
        /// is new to PreviousSettings, and it trims AppliedSettings.
        /// </summary>
        protected override bool ExecuteEntityPolicySettings()
        {
            // Starts true and only turns false on the early return for a missing key or in the
            // catch block; nothing sets it back to true, so one failed setting marks the whole
            // pass as failed.
            bool result = true;
            RegistryKey localMachineLsaKey;
            RegistryKey localMachineLsaSubKey;
            RegistryKey vuemUpmRootKey;
            // Per-setting outcome, set to true for each changed setting and cleared for an unknown
            // name or an exception.
            bool settingsSuccessfulApplied;

            // One flag per multi-name branch below. A branch calls its helper only while its flag
            // is false, so when both the enable setting and its value setting changed in the same
            // pass the helper, which reads both from CurrentSettings anyway, writes once. The flag
            // is set only after the helper returns, so a helper that throws leaves it false and a
            // second matching name retries it in the same pass.
            bool accountList3Applied = false;
            bool accountList4Applied = false;
            bool conditionalDWord7Applied = false;
            bool conditionalString6Applied = false;
            bool conditionalString7Applied = false;
            bool conditionalDWord6Applied = false;
            bool conditionalDWord5Applied = false;
            bool conditionalString5Applied = false;
            bool conditionalDWord4Applied = false;
            bool conditionalString4Applied = false;
            bool multiDWordApplied = false;
            bool conditionalDWord3Applied = false;
            bool conditionalString3Applied = false;
            bool list14Applied = false;
            bool list13Applied = false;
            bool list12Applied = false;
            bool list11Applied = false;
            bool list10Applied = false;
            bool list9Applied = false;
            bool list8Applied = false;
            bool enabledDWordApplied = false;
            bool conditionalDWord2Applied = false;
            bool accountList2Applied = false;
            bool accountList1Applied = false;
            bool conditionalString2Applied = false;
            bool conditionalString1Applied = false;
            bool settingsGroup1Applied = false;
            bool settingsGroup2Applied = false;
            bool conditionalDWord1Applied = false;
            bool list1Applied = false;
            bool enabledStringApplied = false;
            bool list7Applied = false;
            bool list2Applied = false;
            bool list3Applied = false;
            bool list4Applied = false;
            bool list5Applied = false;
            bool list6Applied = false;
            bool list15Applied = false;
            bool credentialedDrivesApplied = false;
            bool conditionalString8Applied = false;

            // CurrentSettings is the repository's UPM list narrowed by one cached predicate. Every
            // helper below reads its inputs from this list, so it must be assigned before the loop
            // starts.
            CurrentSettings =
                AgentServiceSettings.DataRepository.UpmConfigurationSettings
                    .Where(PredicateCache.SettingFilter1 ?? (PredicateCache.SettingFilter1 = PredicateCache.Instance.jd))
                    .ToList();
            // AppliedSettings starts as a second filtered copy of the repository list; the loop
            // only ever removes entries from it.
            AppliedSettings = AgentServiceSettings.DataRepository.UpmConfigurationSettings
                .Where(PredicateCache.SettingFilter2 ?? (PredicateCache.SettingFilter2 = PredicateCache.Instance.je)).ToList();

            // Only settings that PreviousSettings does not contain are processed, so an unchanged
            // setting costs nothing. Which entries count as equal depends on how Contains compares
            // VUEMUPMConfigurationSetting instances. An empty CurrentSettings, or one whose
            // entries are all in PreviousSettings, returns true without opening the registry.
            foreach (var appliedUpmSetting in CurrentSettings)
                if (!PreviousSettings.Contains(appliedUpmSetting))
                {
                    // Assumed successful until the fallback branch or the catch block says
                    // otherwise.
                    settingsSuccessfulApplied = true;

                    // Set for every changed setting, including unknown names and settings that
                    // later fail, and never cleared in this method.
                    SettingUpdated = true;

                    // The name of each changed setting is logged only in debug mode.
                    if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddWarning(MiscUtils.GetCodePath(),
                            StringLookup.bg(-240201860) +
                            appliedUpmSetting.Name);

                    // The HKLM handles are fetched again for every changed setting because the
                    // finally block closes them at the end of each iteration.
                    localMachineLsaKey = Registry.LocalMachine;

                    // A missing subkey ends the whole pass with false at once: later settings are
                    // not processed, and the current one is not removed from AppliedSettings.
                    if (localMachineLsaKey.OpenSubKey(StringLookup.bg(-240201939), true) == null)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(),
                            StringLookup.bg(-240201787));

                        return false;
                    }

                    // Opened writable because a child key may have to be created under it.
                    localMachineLsaSubKey = localMachineLsaKey.OpenSubKey(StringLookup.bg(-240201939), true);

                    // The child key is created on demand, so a first run on a machine without it
                    // can still write values.
                    if (localMachineLsaSubKey.OpenSubKey(StringLookup.bg(-240201750)) == null)
                        localMachineLsaSubKey.CreateSubKey(StringLookup.bg(-240201750));

                    // Writable handle handed to every helper; all values and subkeys written in
                    // this pass land under this key.
                    vuemUpmRootKey = localMachineLsaSubKey.OpenSubKey(StringLookup.bg(-240201750), true);

                    try
                    {
                        var appliedVuemUpmSettingName = appliedUpmSetting.Name;

                        // The chain stops at the first branch whose string equals the setting
                        // name, so a name listed in two branches would only ever reach the earlier
                        // one.
                        if (appliedVuemUpmSettingName == StringLookup.bg(-240201846))
                        {
                            // Single-value branches store the setting's text as a DWORD.
                            // uint.Parse accepts 0 to 4294967295, so "300" becomes DWORD 300,
                            // while "-1", "abc" or null throws and lands in the catch below.
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240201846), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202210) || appliedVuemUpmSettingName == StringLookup.bg(-240202187))
                        {
                            // Either name of this pair triggers an account-list helper, which
                            // rebuilds a subkey of SID and account-name entries.
                            if (!accountList3Applied)
                            {
                                ExecuteAccountListPolicyAction3(vuemUpmRootKey);
                                accountList3Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202037) || appliedVuemUpmSettingName == StringLookup.bg(-240202013))
                        {
                            // Second account-list pair; same rebuild, but into the subkey that its
                            // own helper names.
                            if (!accountList4Applied)
                            {
                                ExecuteAccountListPolicyAction4(vuemUpmRootKey);
                                accountList4Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240201818))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240201818), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203380) || appliedVuemUpmSettingName == StringLookup.bg(-240203357))
                        {
                            // Conditional string pair: the helper writes the text when the enable
                            // setting is on and deletes it when off, so a change to either the
                            // flag or the text needs the same single call.
                            if (!conditionalString6Applied)
                            {
                                ExecuteConditionalStringPolicyAction6(vuemUpmRootKey);
                                conditionalString6Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203331) || appliedVuemUpmSettingName == StringLookup.bg(-240202154))
                        {
                            if (!conditionalString7Applied)
                            {
                                ExecuteConditionalStringPolicyAction7(vuemUpmRootKey);
                                conditionalString7Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240201806))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240201806), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202666))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202666), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202633))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202633), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202750))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202750), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240201919) || appliedVuemUpmSettingName == StringLookup.bg(-240201883))
                        {
                            // Conditional DWORD pair; it works like the string pairs, but the
                            // helper runs the value through uint.Parse before writing it.
                            if (!conditionalDWord7Applied)
                            {
                                ExecuteConditionalDWordPolicyAction7(vuemUpmRootKey);
                                conditionalDWord7Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203457) || appliedVuemUpmSettingName == StringLookup.bg(-240203292))
                        {
                            if (!conditionalDWord6Applied)
                            {
                                ExecuteConditionalDWordPolicyAction6(vuemUpmRootKey);
                                conditionalDWord6Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202705))
                        {
                            // Here the value name passed to SetValue comes from a different
                            // StringLookup.bg argument than the one compared with the setting
                            // name, so the setting and the registry value it writes are not named
                            // alike; two later single-value branches do the same.
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240191941), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203416) || appliedVuemUpmSettingName == StringLookup.bg(-240203502))
                        {
                            if (!conditionalDWord5Applied)
                            {
                                ExecuteConditionalDWordPolicyAction5(vuemUpmRootKey);
                                conditionalDWord5Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203585) || appliedVuemUpmSettingName == StringLookup.bg(-240203438))
                        {
                            if (!conditionalString5Applied)
                            {
                                ExecuteConditionalStringPolicyAction5(vuemUpmRootKey);
                                conditionalString5Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202545))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202545), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202508))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202508), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202585))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202585), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203626) || appliedVuemUpmSettingName == StringLookup.bg(-240203615))
                        {
                            if (!conditionalDWord4Applied)
                            {
                                ExecuteConditionalDWordPolicyAction4(vuemUpmRootKey);
                                conditionalDWord4Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203722) || appliedVuemUpmSettingName == StringLookup.bg(-240203581))
                        {
                            if (!conditionalString4Applied)
                            {
                                ExecuteConditionalStringPolicyAction4(vuemUpmRootKey);
                                conditionalString4Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203565) || appliedVuemUpmSettingName == StringLookup.bg(-240203533))
                        {
                            // Unlike the conditional pairs, this helper also writes the enable
                            // flag itself as a DWORD in both states.
                            if (!enabledStringApplied)
                            {
                                ExecuteEnabledStringPolicyAction(vuemUpmRootKey);
                                enabledStringApplied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202426))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202426), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202403))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202403), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202369))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202369), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202476))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202476), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202446))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202446), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202304))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202304), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202258))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240191763), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202355))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240191857), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202133) || appliedVuemUpmSettingName == StringLookup.bg(-240202237))
                        {
                            if (!conditionalString8Applied)
                            {
                                ExecuteConditionalStringPolicyAction8(vuemUpmRootKey);
                                conditionalString8Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202344))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202344), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203767) || appliedVuemUpmSettingName == StringLookup.bg(-240203738))
                        {
                            // Either name triggers the helper that splits one ';'-separated
                            // setting into eleven DWORD values.
                            if (!multiDWordApplied)
                            {
                                ExecuteMultiDWordPolicyAction(vuemUpmRootKey);
                                multiDWordApplied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203666) || appliedVuemUpmSettingName == StringLookup.bg(-240203654))
                        {
                            if (!conditionalDWord3Applied)
                            {
                                ExecuteConditionalDWordPolicyAction3(vuemUpmRootKey);
                                conditionalDWord3Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202823) || appliedVuemUpmSettingName == StringLookup.bg(-240203694))
                        {
                            if (!conditionalString3Applied)
                            {
                                ExecuteConditionalStringPolicyAction3(vuemUpmRootKey);
                                conditionalString3Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202317))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240202317), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203907)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192937)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192906)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193003))
                        {
                            // Any of these four names rebuilds the first settings group, so a
                            // change to one member rewrites the value of every member found in
                            // CurrentSettings.
                            if (!settingsGroup1Applied)
                            {
                                ExecuteSettingsGroupPolicyAction1(vuemUpmRootKey);
                                settingsGroup1Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202876) || appliedVuemUpmSettingName == StringLookup.bg(-240202843))
                        {
                            // List pairs: the helper recreates a child subkey holding one string
                            // value per ';'-separated entry of the list setting.
                            if (!list14Applied)
                            {
                                ExecuteListPolicyAction14(vuemUpmRootKey);
                                list14Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202801) || appliedVuemUpmSettingName == StringLookup.bg(-240202784))
                        {
                            if (!list13Applied)
                            {
                                ExecuteListPolicyAction13(vuemUpmRootKey);
                                list13Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204153) || appliedVuemUpmSettingName == StringLookup.bg(-240204121))
                        {
                            if (!conditionalDWord1Applied)
                            {
                                ExecuteConditionalDWordPolicyAction1(vuemUpmRootKey);
                                conditionalDWord1Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203835)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192972)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192824)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192788)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192896)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192860)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192840)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192676)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192656)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192748)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192728)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192564)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192544)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192636)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192616)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240192580)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193456)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193420)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193528)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193492)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193344)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193308)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193288)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193380)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193360)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193196)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193176)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193268)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193248)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193084)
                                 || appliedVuemUpmSettingName == StringLookup.bg(-240193064))
                        {
                            // A single flag covers this whole set of names, so however many of
                            // them changed, the second group subkey is written once per pass.
                            if (!settingsGroup2Applied)
                            {
                                ExecuteSettingsGroupPolicyAction2(vuemUpmRootKey);
                                settingsGroup2Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202996) || appliedVuemUpmSettingName == StringLookup.bg(-240202964))
                        {
                            if (!list12Applied)
                            {
                                ExecuteListPolicyAction12(vuemUpmRootKey);
                                list12Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240202923) || appliedVuemUpmSettingName == StringLookup.bg(-240202889))
                        {
                            if (!list11Applied)
                            {
                                ExecuteListPolicyAction11(vuemUpmRootKey);
                                list11Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203092) || appliedVuemUpmSettingName == StringLookup.bg(-240202937))
                        {
                            if (!list10Applied)
                            {
                                ExecuteListPolicyAction10(vuemUpmRootKey);
                                list10Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203131) || appliedVuemUpmSettingName == StringLookup.bg(-240203105))
                        {
                            if (!list9Applied)
                            {
                                ExecuteListPolicyAction9(vuemUpmRootKey);
                                list9Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203064) || appliedVuemUpmSettingName == StringLookup.bg(-240203027))
                        {
                            if (!list8Applied)
                            {
                                ExecuteListPolicyAction8(vuemUpmRootKey);
                                list8Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240193028))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240193028), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203245) || appliedVuemUpmSettingName == StringLookup.bg(-240203212))
                        {
                            if (!list7Applied)
                            {
                                ExecuteListPolicyAction7(vuemUpmRootKey);
                                list7Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240193124))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240193124), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204576) || appliedVuemUpmSettingName == StringLookup.bg(-240204548))
                        {
                            // This helper stores the enable flag as its own DWORD before deciding
                            // whether to write or delete the second value.
                            if (!enabledDWordApplied)
                            {
                                ExecuteEnabledDWordPolicyAction(vuemUpmRootKey);
                                enabledDWordApplied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240193108))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240193108), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204759) || appliedVuemUpmSettingName == StringLookup.bg(-240204597))
                        {
                            if (!conditionalDWord2Applied)
                            {
                                ExecuteConditionalDWordPolicyAction2(vuemUpmRootKey);
                                conditionalDWord2Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204678) || appliedVuemUpmSettingName == StringLookup.bg(-240204784))
                        {
                            if (!accountList2Applied)
                            {
                                ExecuteAccountListPolicyAction2(vuemUpmRootKey);
                                accountList2Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204099) || appliedVuemUpmSettingName == StringLookup.bg(-240203942))
                        {
                            if (!list1Applied)
                            {
                                ExecuteListPolicyAction1(vuemUpmRootKey);
                                list1Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240191934))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240191934), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204727) || appliedVuemUpmSettingName == StringLookup.bg(-240204704))
                        {
                            if (!accountList1Applied)
                            {
                                ExecuteAccountListPolicyAction1(vuemUpmRootKey);
                                accountList1Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203870) || appliedVuemUpmSettingName == StringLookup.bg(-240203844))
                        {
                            if (!conditionalString2Applied)
                            {
                                ExecuteConditionalStringPolicyAction2(vuemUpmRootKey);
                                conditionalString2Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203889) || appliedVuemUpmSettingName == StringLookup.bg(-240203873))
                        {
                            if (!conditionalString1Applied)
                            {
                                ExecuteConditionalStringPolicyAction1(vuemUpmRootKey);
                                conditionalString1Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240191918))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240191918), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240191880) || appliedVuemUpmSettingName == StringLookup.bg(-240204060))
                        {
                            // Credentialed drives: besides storing the DWORD, the helper connects
                            // or disconnects network drives, so a Win32 failure on one path is
                            // only logged there and does not fail the setting.
                            if (!credentialedDrivesApplied)
                            {
                                this.ExecuteCredentialedDrivesPolicyAction(vuemUpmRootKey);
                                credentialedDrivesApplied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204652) || appliedVuemUpmSettingName == StringLookup.bg(-240204618))
                        {
                            if (!list2Applied)
                            {
                                ExecuteListPolicyAction2(vuemUpmRootKey);
                                list2Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204469) || appliedVuemUpmSettingName == StringLookup.bg(-240204431))
                        {
                            if (!list3Applied)
                            {
                                ExecuteListPolicyAction3(vuemUpmRootKey);
                                list3Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204518) || appliedVuemUpmSettingName == StringLookup.bg(-240204352))
                        {
                            if (!list4Applied)
                            {
                                ExecuteListPolicyAction4(vuemUpmRootKey);
                                list4Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240204311) || appliedVuemUpmSettingName == StringLookup.bg(-240204386))
                        {
                            if (!list5Applied)
                            {
                                ExecuteListPolicyAction5(vuemUpmRootKey);
                                list5Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240203194) || appliedVuemUpmSettingName == StringLookup.bg(-240203157))
                        {
                            if (!list6Applied)
                            {
                                ExecuteListPolicyAction6(vuemUpmRootKey);
                                list6Applied = true;
                            }
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240191972))
                        {
                            vuemUpmRootKey.SetValue(StringLookup.bg(-240191972), uint.Parse(appliedUpmSetting.Value), RegistryValueKind.DWord);
                        }
                        else if (appliedVuemUpmSettingName == StringLookup.bg(-240201990) || appliedVuemUpmSettingName == StringLookup.bg(-240202078))
                        {
                            if (!list15Applied)
                            {
                                ExecuteListPolicyAction15(vuemUpmRootKey);
                                list15Applied = true;
                            }
                        }
                        else
                        {
                            // A name with no branch is logged in debug mode only and counted as
                            // not applied, but it does not make the method return false.
                            if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                                Logger.AddWarning(MiscUtils.GetCodePath(),
                                    StringLookup.bg(-240191830) +
                                    appliedUpmSetting.Name);

                            settingsSuccessfulApplied = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from parsing, registry access or a helper ends up here: it
                        // is logged by message, the setting counts as not applied and the pass
                        // result becomes false, yet the loop carries on with the next setting.
                        Logger.AddException(MiscUtils.GetCodePath(), ex.Message);

                        settingsSuccessfulApplied = false;
                        result = false;
                    }
                    finally
                    {
                        // Closed at the end of every iteration, on success and on failure alike,
                        // which is why the handles are fetched again at the top of the next one.
                        vuemUpmRootKey.Close();
                        localMachineLsaSubKey.Close();
                        localMachineLsaKey.Close();
                    }

                    // Among the changed settings, only those that matched a branch and finished
                    // without an exception remain in AppliedSettings; settings skipped as
                    // unchanged are never removed.
                    if (!settingsSuccessfulApplied)
                        AppliedSettings.Remove(appliedUpmSetting);
                }

            return result;
        }

        /// <summary>
        /// Reads the credentialed-drives setting, stores its number as a DWORD, then applies the
        /// drive mappings. The DWORD is written first, so text that uint.Parse rejects throws
        /// before any drive is touched; if no setting matches the cached predicate, FirstOrDefault
        /// yields null and reading Value throws.
        /// </summary>
        private void ExecuteCredentialedDrivesPolicyAction(RegistryKey vuemUpmRootKey)
        {
            var credentialedDrivesValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter3 ?? (PredicateCache.SettingFilter3 = PredicateCache.Instance.jf)).Value;

            vuemUpmRootKey.SetValue(StringLookup.bg(-240204060), uint.Parse(credentialedDrivesValue), RegistryValueKind.DWord);

            // The same text is read a second time as a boolean through MiscUtils.StringToBool,
            // which chooses between mapping and unmapping.
            this.ApplyCredentialedDrives(MiscUtils.StringToBool(credentialedDrivesValue));
        }

        /// <summary>
        /// Brings the shared EstablishedSmbConnections map, keyed by lowercased share path with a
        /// credential hash as the value, in line with the stored UPM credentials. Its paths are
        /// then saved in a multi-string value under the agent control key, so a later pass that
        /// starts with an empty map can reload them.
        /// </summary>
        private void ApplyCredentialedDrives(bool credentialedDrivesEnabled)
        {
            // May be null when the agent control key does not exist; every use below is guarded,
            // so drives are still handled but nothing is persisted.
            RegistryKey agentControlKey = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey, true);

            // Seeds an empty multi-string, so the later cast of GetValue to string[] finds an
            // array rather than null.
            if (agentControlKey != null && !agentControlKey.GetValueNames().Contains(StringLookup.bg(-240191650)))
            {
                agentControlKey.SetValue(StringLookup.bg(-240191650), new string[0], RegistryValueKind.MultiString);
            }

            if (credentialedDrivesEnabled)
            {
                // Read once per call. Each credential's Key is used in two forms below: as stored
                // for the hash, and after GetDecryptedKey for the connection.
                IList<UPMCredentialEntry> credentials = AgentServiceSettings.DataRepository.GetAllUpmCredentialsFromEncryptedData();
                // The map lives in AgentServiceSettings, so it outlives this call and remembers
                // what earlier passes connected.
                ConcurrentDictionary<string, string> connections = AgentServiceSettings.SmbConnections.EstablishedSmbConnections;

                // An empty map, as after a restart, is refilled from the persisted list with empty
                // hashes. That lets stale paths be found and disconnected, and it makes any path
                // still named by a credential look changed, so it is connected again.
                if (connections.Count == 0 && agentControlKey != null)
                {
                    // The cast to string[] expects the multi-string value seeded above.
                    foreach (string connectionPath in (string[])agentControlKey.GetValue(StringLookup.bg(-240191650)))
                        connections.TryAdd(connectionPath, string.Empty);
                }

                // Every known path starts out marked stale, and a credential naming the same path
                // clears the mark; paths still marked after the credential loop are disconnected.
                // Example: the map holds p1 and p2 and the credentials name only p1, so only p2 is
                // disconnected.
                var staleConnections = new Dictionary<string, bool>();
                foreach (KeyValuePair<string, string> connection in connections)
                    staleConnections[connection.Key] = true;

                foreach (UPMCredentialEntry credential in credentials)
                {
                    // In debug mode the credential id, path and user name are logged, but not the
                    // key.
                    if (AgentServiceSettings.ServiceAdvancedOptions.AgentServiceDebugMode)
                        Logger.AddEvent(MiscUtils.GetCodePath(),
                            string.Format(StringLookup.bg(-240191629), credential.IdItem, credential.Path, credential.Username));

                    // Paths are lowercased for lookup and storage, so two credentials whose paths
                    // differ only in case share one map entry.
                    string connectionPath = credential.Path.ToLower();
                    if (staleConnections.ContainsKey(connectionPath))
                        staleConnections[connectionPath] = false;

                    // The hash covers the lowercased user name, a separator and the stored key. A
                    // changed user name or a re-stored key therefore yields a different hash and
                    // forces a reconnect, while an unchanged credential leaves its mapping alone.
                    string connectionHash = this.ComputeSha256Hash(credential.Username.ToLower() + StringLookup.bg(-240191699) + credential.Key);

                    // Connects when the path is new or its hash differs. Example: the map holds p1
                    // with hash H1; the credential's key changes and gives H2, which is not H1, so
                    // p1 is reconnected and H2 is stored.
                    if (!connections.ContainsKey(connectionPath) || connections[connectionPath] != connectionHash)
                    {
                        try
                        {
                            // GetDecryptedKey runs only when a connection is actually attempted.
                            string password = UpmCredentialHelper.GetDecryptedKey(credential.Key);
                            NetworkDriveUtils.ConnectDrive(null, credential.Path, true, credential.Username, password, true);
                            // The hash is stored only after ConnectDrive returns, so a failed
                            // connect leaves the old entry, or none, and the next pass tries
                            // again.
                            connections[connectionPath] = connectionHash;
                        }
                        catch (Win32Exception ex)
                        {
                            // Only Win32Exception is caught and logged, with the path and native
                            // error code; other exception types leave this method.
                            Logger.AddException(MiscUtils.GetCodePath(),
                                string.Format(StringLookup.bg(-240191691), credential.Path, ex.NativeErrorCode));
                        }
                    }
                }

                // Removing entries while enumerating is allowed because the map is a
                // ConcurrentDictionary. Paths added by the credential loop are not in
                // staleConnections, so they are never disconnected here.
                foreach (KeyValuePair<string, string> connection in connections)
                {
                    if (staleConnections.ContainsKey(connection.Key) && staleConnections[connection.Key])
                    {
                        try
                        {
                            // The entry is removed only after DisconnectDrive returns; a failed
                            // disconnect keeps the path in the map and in the persisted list, so
                            // it is tried again on the next pass.
                            NetworkDriveUtils.DisconnectDrive(connection.Key, true);
                            string removedHash;
                            connections.TryRemove(connection.Key, out removedHash);
                        }
                        catch (Win32Exception ex)
                        {
                            Logger.AddException(MiscUtils.GetCodePath(),
                                string.Format(StringLookup.bg(-240191515), connection.Key, ex.NativeErrorCode));
                        }
                    }
                }
            }
            else
            {
                // Disabled: every known mapping is dropped instead of being compared with the
                // credentials.
                DisconnectCredentialedDrives(agentControlKey);
            }

            // Read after the changes above, so the persisted list matches the map as it stands
            // now; after the disabled branch it is empty.
            string[] establishedConnections = AgentServiceSettings.SmbConnections.EstablishedSmbConnections.Keys.ToArray();
            if (agentControlKey != null)
            {
                // Saving the paths is what lets a later pass that starts with an empty map find
                // mappings to compare or remove.
                agentControlKey.SetValue(StringLookup.bg(-240191650), establishedConnections, RegistryValueKind.MultiString);
                agentControlKey.Close();
            }
        }

        /// <summary>
        /// Disconnects every path in the shared map, first seeding the map from the persisted list
        /// when it is empty, then clears the map whatever the outcome. A path whose disconnect
        /// failed is therefore forgotten, and the list the caller writes afterwards no longer
        /// contains it.
        /// </summary>
        private void DisconnectCredentialedDrives(RegistryKey agentControlKey)
        {
            ConcurrentDictionary<string, string> connections = AgentServiceSettings.SmbConnections.EstablishedSmbConnections;

            // Same seeding as in ApplyCredentialedDrives, so drives mapped before a restart are
            // still disconnected.
            if (connections.Count == 0 && agentControlKey != null)
            {
                foreach (string connectionPath in (string[])agentControlKey.GetValue(StringLookup.bg(-240191650)))
                    connections.TryAdd(connectionPath, string.Empty);
            }

            foreach (KeyValuePair<string, string> connection in connections)
            {
                try
                {
                    NetworkDriveUtils.DisconnectDrive(connection.Key, true);
                }
                catch (Win32Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(),
                        string.Format(StringLookup.bg(-240191515), connection.Key, ex.NativeErrorCode));
                }
            }

            AgentServiceSettings.SmbConnections.EstablishedSmbConnections.Clear();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input with SHA-256 and returns the 32-byte digest as text,
        /// each byte formatted with the format string passed to ToString and appended in order. The
        /// result is the same for the same input, which is what lets ApplyCredentialedDrives
        /// compare a stored hash with a fresh one.
        /// </summary>
        private string ComputeSha256Hash(string input)
        {
            // Each call creates and disposes its own SHA256 instance, so calls share no hash
            // state.
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                var builder = new StringBuilder();
                // Runs 32 times, once per digest byte.
                for (int index = 0; index < hash.Length; index++)
                    builder.Append(hash[index].ToString(StringLookup.bg(-240191595)));

                return builder.ToString();
            }
        }

        /// <summary>
        /// Conditional DWORD helper: it reads the enable setting and the value setting from
        /// CurrentSettings through two cached predicates. The value is written only when
        /// MiscUtils.IntToBool reports true for the enable number; otherwise any existing value is
        /// deleted, so turning the flag off also cleans up. Example: if 1 counts as true, enable
        /// "1" with value "30" writes DWORD 30. If either setting is missing, reading Value throws.
        /// </summary>
        private void ExecuteConditionalDWordPolicyAction1(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter4 ?? (PredicateCache.SettingFilter4 = PredicateCache.Instance.jg)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter5 ?? (PredicateCache.SettingFilter5 = PredicateCache.Instance.jh)).Value;

            // int.Parse runs before the branch, so a non-numeric enable value throws even when
            // nothing would be written.
            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240204121), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240204121));
        }

        /// <summary>
        /// Plain list: it hands the text to the shared list writer with resolveAccounts false, so
        /// each ';'-separated entry is written as it is.
        /// </summary>
        private void ExecuteListPolicyAction1(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter6 ?? (PredicateCache.SettingFilter6 = PredicateCache.Instance.ji)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter7 ?? (PredicateCache.SettingFilter7 = PredicateCache.Instance.jj)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240203942), listValue, false);
        }

        /// <summary>
        /// Settings group: the enable setting decides whether the group subkey is kept. Where keeps
        /// every matching setting, not just the first, and each one becomes a DWORD in that subkey.
        /// </summary>
        private void ExecuteSettingsGroupPolicyAction1(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter8 ?? (PredicateCache.SettingFilter8 = PredicateCache.Instance.jk)).Value;
            var groupSettings = CurrentSettings.Where(PredicateCache.SettingFilter9 ?? (PredicateCache.SettingFilter9 = PredicateCache.Instance.jl)).ToList();

            this.ExecuteSettingsGroupPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240191588), groupSettings);
        }

        /// <summary>
        /// Second settings group, built the same way as the first but with its own predicates and
        /// subkey name.
        /// </summary>
        private void ExecuteSettingsGroupPolicyAction2(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter10 ?? (PredicateCache.SettingFilter10 = PredicateCache.Instance.jm)).Value;
            var groupSettings = CurrentSettings.Where(PredicateCache.SettingFilter11 ?? (PredicateCache.SettingFilter11 = PredicateCache.Instance.jn)).ToList();

            this.ExecuteSettingsGroupPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240191559), groupSettings);
        }

        /// <summary>
        /// String variant of the conditional helper: the text is stored unparsed as a string value,
        /// so an empty text is written as an empty string, while a null value throws.
        /// </summary>
        private void ExecuteConditionalStringPolicyAction1(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter12 ?? (PredicateCache.SettingFilter12 = PredicateCache.Instance.jo)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter13 ?? (PredicateCache.SettingFilter13 = PredicateCache.Instance.jp)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203873), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203873));
        }

        private void ExecuteConditionalStringPolicyAction2(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter14 ?? (PredicateCache.SettingFilter14 = PredicateCache.Instance.jq)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter15 ?? (PredicateCache.SettingFilter15 = PredicateCache.Instance.jr)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203844), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203844));
        }

        /// <summary>
        /// Account list: resolveAccounts true makes the list writer translate each SID through
        /// UserSidHelper before storing it.
        /// </summary>
        private void ExecuteAccountListPolicyAction1(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter16 ?? (PredicateCache.SettingFilter16 = PredicateCache.Instance.js)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter17 ?? (PredicateCache.SettingFilter17 = PredicateCache.Instance.jt)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240204704), listValue, true);
        }

        private void ExecuteAccountListPolicyAction2(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter18 ?? (PredicateCache.SettingFilter18 = PredicateCache.Instance.ju)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter19 ?? (PredicateCache.SettingFilter19 = PredicateCache.Instance.jv)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240204784), listValue, true);
        }

        private void ExecuteConditionalDWordPolicyAction2(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter20 ?? (PredicateCache.SettingFilter20 = PredicateCache.Instance.jw)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter21 ?? (PredicateCache.SettingFilter21 = PredicateCache.Instance.jx)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240204597), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240204597));
        }

        /// <summary>
        /// Unlike the conditional helpers, this one first stores the enable number itself as a
        /// DWORD, so the flag is kept in the registry in both states; because that write uses
        /// uint.Parse, a negative enable value throws before the branch.
        /// </summary>
        private void ExecuteEnabledDWordPolicyAction(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter22 ?? (PredicateCache.SettingFilter22 = PredicateCache.Instance.jy)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter23 ?? (PredicateCache.SettingFilter23 = PredicateCache.Instance.jz)).Value;

            vuemUpmRootKey.SetValue(StringLookup.bg(-240204576), uint.Parse(enabledValue), RegistryValueKind.DWord);

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240204548), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240204548));
        }

        /// <summary>
        /// The subkey name here comes from its own StringLookup.bg argument rather than reusing the
        /// second matched setting name, as most of the other list helpers do.
        /// </summary>
        private void ExecuteListPolicyAction2(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter24 ?? (PredicateCache.SettingFilter24 = PredicateCache.Instance.ka)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter25 ?? (PredicateCache.SettingFilter25 = PredicateCache.Instance.kb)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240192409), listValue, false);
        }

        private void ExecuteListPolicyAction3(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter26 ?? (PredicateCache.SettingFilter26 = PredicateCache.Instance.kc)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter27 ?? (PredicateCache.SettingFilter27 = PredicateCache.Instance.kd)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240204431), listValue, false);
        }

        private void ExecuteListPolicyAction4(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter28 ?? (PredicateCache.SettingFilter28 = PredicateCache.Instance.ke)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter29 ?? (PredicateCache.SettingFilter29 = PredicateCache.Instance.kf)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240204352), listValue, false);
        }

        private void ExecuteListPolicyAction5(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter30 ?? (PredicateCache.SettingFilter30 = PredicateCache.Instance.kg)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter31 ?? (PredicateCache.SettingFilter31 = PredicateCache.Instance.kh)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240204386), listValue, false);
        }

        private void ExecuteListPolicyAction6(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter32 ?? (PredicateCache.SettingFilter32 = PredicateCache.Instance.ki)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter33 ?? (PredicateCache.SettingFilter33 = PredicateCache.Instance.kj)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240203157), listValue, false);
        }

        private void ExecuteListPolicyAction7(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter34 ?? (PredicateCache.SettingFilter34 = PredicateCache.Instance.kk)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter35 ?? (PredicateCache.SettingFilter35 = PredicateCache.Instance.kl)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240203212), listValue, false);
        }

        private void ExecuteListPolicyAction8(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter36 ?? (PredicateCache.SettingFilter36 = PredicateCache.Instance.km)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter37 ?? (PredicateCache.SettingFilter37 = PredicateCache.Instance.kn)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240203027), listValue, false);
        }

        private void ExecuteListPolicyAction9(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter38 ?? (PredicateCache.SettingFilter38 = PredicateCache.Instance.ko)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter39 ?? (PredicateCache.SettingFilter39 = PredicateCache.Instance.kp)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240203105), listValue, false);
        }

        private void ExecuteListPolicyAction10(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter40 ?? (PredicateCache.SettingFilter40 = PredicateCache.Instance.kq)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter41 ?? (PredicateCache.SettingFilter41 = PredicateCache.Instance.kr)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240202937), listValue, false);
        }

        private void ExecuteListPolicyAction11(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter42 ?? (PredicateCache.SettingFilter42 = PredicateCache.Instance.ks)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter43 ?? (PredicateCache.SettingFilter43 = PredicateCache.Instance.kt)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240202889), listValue, false);
        }

        private void ExecuteListPolicyAction12(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter44 ?? (PredicateCache.SettingFilter44 = PredicateCache.Instance.ku)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter45 ?? (PredicateCache.SettingFilter45 = PredicateCache.Instance.kv)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240202964), listValue, false);
        }

        private void ExecuteListPolicyAction13(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter46 ?? (PredicateCache.SettingFilter46 = PredicateCache.Instance.kw)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter47 ?? (PredicateCache.SettingFilter47 = PredicateCache.Instance.kx)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240202784), listValue, false);
        }

        private void ExecuteListPolicyAction14(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter48 ?? (PredicateCache.SettingFilter48 = PredicateCache.Instance.ky)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter49 ?? (PredicateCache.SettingFilter49 = PredicateCache.Instance.kz)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240202843), listValue, false);
        }

        private void ExecuteConditionalStringPolicyAction3(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter50 ?? (PredicateCache.SettingFilter50 = PredicateCache.Instance.la)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter51 ?? (PredicateCache.SettingFilter51 = PredicateCache.Instance.lb)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203694), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203694));
        }

        private void ExecuteConditionalDWordPolicyAction3(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter52 ?? (PredicateCache.SettingFilter52 = PredicateCache.Instance.lc)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter53 ?? (PredicateCache.SettingFilter53 = PredicateCache.Instance.ld)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203654), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203654));
        }

        /// <summary>
        /// Multi-DWORD helper: when enabled, the value setting is split on ';' and parts 0 to 10
        /// are each parsed and written to their own DWORD. Example: a text of eleven numbers
        /// "1;0;5;..." writes eleven values in that order. With fewer than eleven parts, indexing
        /// past the end throws after the earlier values were written; parts beyond the eleventh are
        /// ignored. When disabled, all eleven names are deleted.
        /// </summary>
        private void ExecuteMultiDWordPolicyAction(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter54 ?? (PredicateCache.SettingFilter54 = PredicateCache.Instance.le)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter55 ?? (PredicateCache.SettingFilter55 = PredicateCache.Instance.lf)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                // Split keeps empty parts, so "1;;3" gives an empty second part, which uint.Parse
                // rejects.
                string[] values = settingValue.Split(';');
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192400), uint.Parse(values[0]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192503), uint.Parse(values[1]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192465), uint.Parse(values[2]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192310), uint.Parse(values[3]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192278), uint.Parse(values[4]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192372), uint.Parse(values[5]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192341), uint.Parse(values[6]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192170), uint.Parse(values[7]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192152), uint.Parse(values[8]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192252), uint.Parse(values[9]), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192225), uint.Parse(values[10]), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192400));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192503));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192465));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192310));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192278));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192372));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192341));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192170));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192152));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192252));
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192225));
        }

        private void ExecuteConditionalStringPolicyAction4(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter56 ?? (PredicateCache.SettingFilter56 = PredicateCache.Instance.lg)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter57 ?? (PredicateCache.SettingFilter57 = PredicateCache.Instance.lh)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203581), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203581));
        }

        /// <summary>
        /// Stores the enable number as a DWORD under the first matched name in both states. When
        /// enabled it also writes the text under a value name from a separate StringLookup.bg
        /// argument; when disabled it deletes that text value. int.Parse gives a signed number
        /// here, so, unlike the uint.Parse helpers, a negative enable value does not throw at the
        /// write.
        /// </summary>
        private void ExecuteEnabledStringPolicyAction(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter58 ?? (PredicateCache.SettingFilter58 = PredicateCache.Instance.li)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter59 ?? (PredicateCache.SettingFilter59 = PredicateCache.Instance.lj)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203565), int.Parse(enabledValue), RegistryValueKind.DWord);
                vuemUpmRootKey.SetValue(StringLookup.bg(-240192216), settingValue, RegistryValueKind.String);
                return;
            }

            vuemUpmRootKey.SetValue(StringLookup.bg(-240203565), int.Parse(enabledValue), RegistryValueKind.DWord);
            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240192216));
        }

        private void ExecuteConditionalDWordPolicyAction4(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter60 ?? (PredicateCache.SettingFilter60 = PredicateCache.Instance.lk)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter61 ?? (PredicateCache.SettingFilter61 = PredicateCache.Instance.ll)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203615), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203615));
        }

        private void ExecuteConditionalStringPolicyAction5(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter62 ?? (PredicateCache.SettingFilter62 = PredicateCache.Instance.lm)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter63 ?? (PredicateCache.SettingFilter63 = PredicateCache.Instance.ln)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203438), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203438));
        }

        private void ExecuteConditionalDWordPolicyAction5(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter64 ?? (PredicateCache.SettingFilter64 = PredicateCache.Instance.lo)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter65 ?? (PredicateCache.SettingFilter65 = PredicateCache.Instance.lp)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203502), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203502));
        }

        private void ExecuteConditionalDWordPolicyAction6(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter66 ?? (PredicateCache.SettingFilter66 = PredicateCache.Instance.lq)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter67 ?? (PredicateCache.SettingFilter67 = PredicateCache.Instance.lr)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203292), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203292));
        }

        private void ExecuteConditionalStringPolicyAction6(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter68 ?? (PredicateCache.SettingFilter68 = PredicateCache.Instance.ls)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter69 ?? (PredicateCache.SettingFilter69 = PredicateCache.Instance.lt)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203357), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203357));
        }

        private void ExecuteConditionalStringPolicyAction7(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter70 ?? (PredicateCache.SettingFilter70 = PredicateCache.Instance.lu)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter71 ?? (PredicateCache.SettingFilter71 = PredicateCache.Instance.lv)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240203331), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240203331));
        }

        private void ExecuteConditionalStringPolicyAction8(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter72 ?? (PredicateCache.SettingFilter72 = PredicateCache.Instance.lw)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter73 ?? (PredicateCache.SettingFilter73 = PredicateCache.Instance.lx)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240202237), settingValue, RegistryValueKind.String);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240202237));
        }

        /// <summary>
        /// Third account list; its subkey name comes from its own StringLookup.bg argument, and its
        /// SIDs are resolved like those of the other account lists.
        /// </summary>
        private void ExecuteAccountListPolicyAction3(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter74 ?? (PredicateCache.SettingFilter74 = PredicateCache.Instance.ly)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter75 ?? (PredicateCache.SettingFilter75 = PredicateCache.Instance.lz)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240192047), listValue, true);
        }

        private void ExecuteAccountListPolicyAction4(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter76 ?? (PredicateCache.SettingFilter76 = PredicateCache.Instance.ma)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter77 ?? (PredicateCache.SettingFilter77 = PredicateCache.Instance.mb)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240192021), listValue, true);
        }

        private void ExecuteListPolicyAction15(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter78 ?? (PredicateCache.SettingFilter78 = PredicateCache.Instance.mc)).Value;
            var listValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter79 ?? (PredicateCache.SettingFilter79 = PredicateCache.Instance.md)).Value;

            this.ExecuteListSettingPolicyAction(vuemUpmRootKey, enabledValue, StringLookup.bg(-240192122), listValue, false);
        }

        private void ExecuteConditionalDWordPolicyAction7(RegistryKey vuemUpmRootKey)
        {
            var enabledValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter80 ?? (PredicateCache.SettingFilter80 = PredicateCache.Instance.me)).Value;
            var settingValue = CurrentSettings.FirstOrDefault(PredicateCache.SettingFilter81 ?? (PredicateCache.SettingFilter81 = PredicateCache.Instance.mf)).Value;

            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                vuemUpmRootKey.SetValue(StringLookup.bg(-240201883), uint.Parse(settingValue), RegistryValueKind.DWord);
                return;
            }

            DeleteRegistryValueIfExists(vuemUpmRootKey, StringLookup.bg(-240201883));
        }

        /// <summary>
        /// Shared list writer. When enabled it ensures the named subkey under the root, stores the
        /// enable number there as a DWORD, then deletes, recreates and fills a child subkey, so
        /// entries dropped from the setting disappear from the registry instead of lingering. When
        /// disabled it passes the subkey name to DeleteRegistrySubKeyIfExists. The list text is
        /// only used when the list is enabled.
        /// </summary>
        private void ExecuteListSettingPolicyAction(RegistryKey vuemUpmRootKey, string enabledValue, string subKeyName, string listValue, bool resolveAccounts)
        {
            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                CreateRegistrySubKeyIfNotExists(vuemUpmRootKey, subKeyName);
                RegistryKey vuemUpmSetting = vuemUpmRootKey.OpenSubKey(subKeyName, true);
                // If the subkey still cannot be opened, the method returns without writing, and
                // the setting still counts as applied.
                if (vuemUpmSetting == null) return;

                // The enable number is stored with uint.Parse, so a negative number that IntToBool
                // treats as true throws here.
                vuemUpmSetting.SetValue(StringLookup.bg(-240192095), uint.Parse(enabledValue), RegistryValueKind.DWord);

                // Deleting first is what clears entries from an earlier, longer list; recreating
                // the child gives an empty key to write into.
                DeleteRegistrySubKeyIfExists(vuemUpmSetting, StringLookup.bg(-240192077));

                vuemUpmSetting.CreateSubKey(StringLookup.bg(-240192077));
                // From here on the variable refers to the child key, which receives the entries
                // and is the handle closed below.
                vuemUpmSetting = vuemUpmSetting.OpenSubKey(StringLookup.bg(-240192077), true);
                if (vuemUpmSetting == null) return;

                // Account lists go through SID resolution; plain lists store each entry as both
                // the value name and the data.
                if (resolveAccounts)
                    WriteAccountListEntries(listValue, vuemUpmSetting);
                else
                    this.WriteListEntries(listValue, vuemUpmSetting);

                vuemUpmSetting.Close();
                return;
            }

            DeleteRegistrySubKeyIfExists(vuemUpmRootKey, subKeyName);
        }

        /// <summary>
        /// Group writer: like the list writer, it keeps or removes a named subkey depending on the
        /// enable number, but instead of a list it writes each group setting's own name and parsed
        /// value as a DWORD. Example: members named N1 and N2 with values "5" and "0" give N1=5 and
        /// N2=0. The subkey is not cleared first, so values written by earlier passes under names
        /// no longer in the group stay.
        /// </summary>
        private void ExecuteSettingsGroupPolicyAction(RegistryKey vuemUpmRootKey, string enabledValue, string subKeyName, IList<VUEMUPMConfigurationSetting> groupSettings)
        {
            if (MiscUtils.IntToBool(int.Parse(enabledValue)))
            {
                CreateRegistrySubKeyIfNotExists(vuemUpmRootKey, subKeyName);
                RegistryKey vuemUpmSetting = vuemUpmRootKey.OpenSubKey(subKeyName, true);
                if (vuemUpmSetting == null) return;

                // Uses the same enable value name as the list writer.
                vuemUpmSetting.SetValue(StringLookup.bg(-240192095), uint.Parse(enabledValue), RegistryValueKind.DWord);

                // A member whose text is not a valid uint throws in the middle of the loop, after
                // the earlier members were already written.
                foreach (VUEMUPMConfigurationSetting groupSetting in groupSettings)
                    vuemUpmSetting.SetValue(groupSetting.Name, uint.Parse(groupSetting.Value), RegistryValueKind.DWord);

                vuemUpmSetting.Close();
                return;
            }

            DeleteRegistrySubKeyIfExists(vuemUpmRootKey, subKeyName);
        }

        /// <summary>
        /// Writes each ';'-separated entry as a string value whose name and data are both that
        /// entry. Example: "a;b" gives a=a and b=b. A duplicate entry overwrites the same value,
        /// and an empty list text yields one entry with an empty name, which sets the key's default
        /// value.
        /// </summary>
        private void WriteListEntries(string listValue, RegistryKey vuemUpmSetting)
        {
            foreach (string entry in listValue.Split(';'))
                vuemUpmSetting.SetValue(entry, entry, RegistryValueKind.String);
        }

        /// <summary>
        /// Account list writer: it passes the ';'-separated SIDs to UserSidHelper and writes each
        /// resolved account name; it also writes the SID itself when the installed product version
        /// is at or above a Version built from a StringLookup string. Entries are paired by index,
        /// so the resolver's list must hold one name per SID in the same order, or ntAccounts[i]
        /// throws.
        /// </summary>
        private static void WriteAccountListEntries(string listValue, RegistryKey vuemUpmSetting)
        {
            // Split keeps empty parts, so a trailing ';' adds an empty SID that is still passed to
            // the resolver.
            List<string> stringSids = listValue.Split(';').ToList();
            List<string> ntAccounts = UserSidHelper.GetNtAccountsFromStringSids(stringSids);
            // A null version makes the lifted comparison null, and null >= 0 is false, so in that
            // case only the resolved names are written.
            bool writeOriginalEntries = GetInstalledProductVersion()?.CompareTo(new Version(StringLookup.bg(-240192072))) >= 0;

            for (var i = 0; i < stringSids.Count; i++)
            {
                string stringSid = stringSids[i];
                string ntAccount = ntAccounts[i];

                if (writeOriginalEntries)
                    vuemUpmSetting.SetValue(stringSid, stringSid, RegistryValueKind.String);

                // When the resolved name equals the SID ignoring case, it is not written again;
                // with writeOriginalEntries false, such an entry writes nothing at all.
                if (!stringSid.Equals(ntAccount, StringComparison.CurrentCultureIgnoreCase))
                    vuemUpmSetting.SetValue(ntAccount, ntAccount, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Reads a service registry key, takes one of its values as an executable path and returns
        /// that file's product version. It returns null when the key is missing, or when anything
        /// along the way throws.
        /// </summary>
        private static Version GetInstalledProductVersion()
        {
            RegistryKey serviceKey = null;
            string imagePath = null;
            Version productVersion = null;

            try
            {
                serviceKey = Registry.LocalMachine.OpenSubKey(StringLookup.bg(-240190901));
                // A missing key gives null through the ?. chain and skips the version read. A
                // missing value returns the empty default, and GetVersionInfo throws on that, so
                // this too ends in null. Trim removes leading and trailing quote characters, so a
                // quoted path becomes the bare path.
                imagePath = serviceKey?.GetValue(StringLookup.bg(-240190856), string.Empty)?.ToString().Trim('"');
                // new Version throws on a ProductVersion that is null or cannot be parsed as a
                // version, and the catch turns that into null.
                if (imagePath != null)
                    productVersion = new Version(FileVersionInfo.GetVersionInfo(imagePath).ProductVersion);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The key is closed on every path, including the early return from the catch.
                serviceKey?.Close();
            }

            return productVersion;
        }

        [Serializable]
        private sealed partial class PredicateCache
        {
            /// <summary>
            /// Lazily filled predicate slots: each starts null and, on first use, is assigned the
            /// matching method of the shared Instance through the ?? pattern, so later calls reuse
            /// the same delegate instead of converting the method again. Each slot is used in
            /// exactly one place in this class; this one narrows the repository list to
            /// CurrentSettings.
            /// </summary>
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter1;
            /// <summary>
            /// Picks the starting contents of AppliedSettings.
            /// </summary>
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter2;
            /// <summary>
            /// Used only by ExecuteCredentialedDrivesPolicyAction, to find its single setting.
            /// </summary>
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter3;
            /// <summary>
            /// From here on the slots come in pairs: the first of each pair finds a helper's enable
            /// setting, the second its value, list or group members. This pair serves the first
            /// conditional DWORD helper.
            /// </summary>
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter4;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter5;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter6;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter7;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter8;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter9;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter10;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter11;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter12;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter13;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter14;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter15;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter16;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter17;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter18;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter19;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter20;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter21;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter22;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter23;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter24;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter25;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter26;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter27;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter28;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter29;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter30;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter31;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter32;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter33;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter34;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter35;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter36;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter37;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter38;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter39;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter40;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter41;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter42;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter43;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter44;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter45;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter46;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter47;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter48;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter49;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter50;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter51;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter52;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter53;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter54;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter55;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter56;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter57;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter58;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter59;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter60;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter61;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter62;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter63;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter64;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter65;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter66;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter67;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter68;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter69;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter70;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter71;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter72;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter73;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter74;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter75;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter76;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter77;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter78;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter79;
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter80;
            /// <summary>
            /// Second slot of the last pair, read by ExecuteConditionalDWordPolicyAction7 for its
            /// value setting.
            /// </summary>
            public static Func<VUEMUPMConfigurationSetting, bool> SettingFilter81;
            /// <summary>
            /// The one shared object whose instance methods all the slots point to; it is created
            /// when the class is initialised, so the delegates bind to it without further
            /// allocation.
            /// </summary>
            public static readonly PredicateCache Instance = new PredicateCache();
        }
    }
}
