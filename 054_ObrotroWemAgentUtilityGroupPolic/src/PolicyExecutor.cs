/*
 * Reads a JSON list of assigned group policy objects and applies their registry operations for
 * either the local machine or one user, under a named global lock. Run wraps InternalRun and
 * writes the accumulated Results JSON to standard output, while progress and exceptions go to
 * standard error. InternalRun checks that the process runs as Local System, resolves the target,
 * then filters, deduplicates and orders the policies before calling LockedApplyGroupPolicies. That
 * method compares the ordered list with the history RegistryHelper saved on the previous run.
 * Unless nothing changed and force is off, it removes the values created last time, runs every
 * operation, and saves the new value list and policy history. Negative return codes mean a fatal
 * stop; otherwise the result is the number of failed policies.
 */
using Obrotro.Wem.AgentUtility.GroupPolicy.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace Obrotro.Wem.AgentUtility.GroupPolicy
{
    public class PolicyExecutor
    {
        /// <summary>
        /// Used in the lock name for machine runs, so every machine-scope run asks for the same
        /// lock.
        /// </summary>
        private const string LocalSystemSid = "S-1-5-18";
        private const int GlobalLockTimeout = 30000;
        /// <summary>
        /// Filled in by LockedApplyGroupPolicies; Run replaces it wholesale when the return code is
        /// negative.
        /// </summary>
        private JObject Results = new JObject();

        public Options CommandOptions { get; set; }
        private string Username { get; set; }
        private List<AssignedGroupPolicyObject> AssignedPolicies { get; set; }
        private List<AssignedGroupPolicyObject> SortedPolicies { get; set; }
        /// <summary>
        /// Evaluated only when the lock is taken, after InternalRun has upper-cased User, e.g.
        /// "Global\WEMGPUTIL-S-1-5-18" for machine runs or "Global\WEMGPUTIL-S-1-5-21-…" for a
        /// user, so runs for the same target share one name.
        /// </summary>
        private string GlobalLockName => $"Global\\WEMGPUTIL-{(CommandOptions.Machine ? LocalSystemSid : CommandOptions.User)}";
        /// <summary>
        /// Negative values are fatal codes (-2 to -14, or -100 for an unexpected exception); zero
        /// or above is the count of policies that reported errors.
        /// </summary>
        public int ReturnCode { get; set; }
        public string ErrorMessage { get; set; }

        public int Run()
        {
            // The pause comes before any checks, and its prompt goes to standard error so standard
            // output holds only the JSON.
            if (CommandOptions.Pause)
            {
                Console.Error.Write("Press enter to continue...");
                Console.ReadLine();
            }

            try
            {
                // Any exception escaping InternalRun becomes code -100, with the full exception
                // text as the message.
                ReturnCode = InternalRun();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                ReturnCode = -100;
                ErrorMessage = e.ToString();
            }

            // Partial results gathered before a fatal stop, such as PreviousPolicies, are dropped,
            // leaving only {"Error": …}; positive codes keep the full results.
            if (ReturnCode < 0)
            {
                Results = new JObject(new JProperty("Error", ErrorMessage));
            }

            // EscapeHtml escapes HTML-sensitive characters and control characters in the string
            // values; Write adds no trailing newline.
            Console.Write(JsonConvert.SerializeObject(Results, new JsonSerializerSettings { Formatting = Formatting.Indented, StringEscapeHandling = StringEscapeHandling.EscapeHtml }));
            return ReturnCode;
        }

        private int InternalRun()
        {
            // Check for local system token.
            using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
            {
                // The token check comes first, so a run that is not Local System fails with -2
                // before the input is touched.
                if (!windowsIdentity.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    ErrorMessage = $"Access denied.";
                    return -2;
                }
            }

            // Validate command arguments.
            if (string.IsNullOrEmpty(CommandOptions.Input))
            {
                ErrorMessage = "Missing input file.";
                return -3;
            }
            // Resolves a relative path against the current directory, so the existence check, the
            // log lines and the error message all use the full path.
            CommandOptions.Input = Path.GetFullPath(CommandOptions.Input);
            if (!File.Exists(CommandOptions.Input))
            {
                ErrorMessage = $"Input policy file does not exist: " + CommandOptions.Input;
                return -4;
            }
            // When machine is set, User is not read at all.
            if (CommandOptions.Machine)
            {
                Username = "Local Machine";
            }
            else
            {
                if (string.IsNullOrEmpty(CommandOptions.User))
                {
                    ErrorMessage = $"Missing target user.";
                    return -5;
                }
                // Upper-casing keeps the SID in the lock name in one form, e.g. "s-1-5-21-…"
                // becomes "S-1-5-21-…"; a malformed SID or one that cannot be mapped throws inside
                // the try and gives -6.
                CommandOptions.User = CommandOptions.User.ToUpperInvariant();
                try
                {
                    SecurityIdentifier securityIdentifier = new SecurityIdentifier(CommandOptions.User);
                    Username = securityIdentifier.Translate(typeof(NTAccount)).Value;
                    if(string.IsNullOrEmpty(Username))
                    {
                        throw new ArgumentException("Invalid user account.");
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    ErrorMessage = $"Failed to get user name for " + CommandOptions.User;
                    return -6;
                }
            }

            Console.Error.WriteLine($"Apply group policy for {Username}...");
            Console.Error.WriteLine($"Input file: {CommandOptions.Input}");
            Console.Error.WriteLine($"Force update: {CommandOptions.Force}");

            // Read input file
            try
            {
                string json = File.ReadAllText(CommandOptions.Input, Encoding.UTF8);
                // A JSON literal null deserializes to null, which is turned into an exception here
                // so it also ends with -7.
                AssignedPolicies = JsonConvert.DeserializeObject<List<AssignedGroupPolicyObject>>(json);
                if (AssignedPolicies == null)
                {
                    throw new ArgumentNullException("cannot deserialize json string.");
                }
                // Entries that are invalid or have no operations for the current scope are
                // dropped. Entries sharing a GUID are reduced to the one with the highest
                // priority, then the survivors are sorted by ascending priority, with ties broken
                // by ModifiedTime. Example: A(priority 5), A(priority 2), B(priority 3) becomes
                // B(3), A(5), so higher-priority writes land last.
                SortedPolicies = AssignedPolicies.Where(o => IsValidAssignedGroupPolicyObject(o)).GroupBy(o => o.Policy.GUID)
                    .Select(g => g.OrderByDescending(o => o.Assignment.Priority).First())
                    .OrderBy(o => o.Assignment.Priority).ThenBy(o => o.Policy.ModifiedTime).ToList();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                ErrorMessage = "Cannot read input policy file.";
                return -7;
            }

            // Apply policies with global lock
            using (GlobalLock globalLock = new GlobalLock(GlobalLockName, GlobalLockTimeout))
            {
                // Without the lock the run stops with -8 before the registry is opened.
                if (!globalLock.Locked)
                {
                    ErrorMessage = $"Failed to acuqire global lock.";
                    return -8;
                }
                else
                {
                    return LockedApplyGroupPolicies();
                }
            }

        }

        /// <summary>
        /// The null checks must run in this order, because Policy.GUID is read only after Policy is
        /// known to be non-null.
        /// </summary>
        private bool IsValidAssignedGroupPolicyObject(AssignedGroupPolicyObject assignedPolicy)
        {
            if (assignedPolicy == null)
            {
                return false;
            }
            if(assignedPolicy.Assignment == null)
            {
                return false;
            }
            if (assignedPolicy.Policy == null || assignedPolicy.Policy.GUID == Guid.Empty)
            {
                return false;
            }
            return IsRelevantGroupPolicyObject(assignedPolicy.Policy);
        }

        private bool IsRelevantGroupPolicyObject(GroupPolicyObject policy)
        {
            if (policy.RegistryOperations == null)
            {
                return false;
            }
            // This changes the policy object itself: invalid operations are dropped and each
            // remaining one is replaced by its Pretty() form. The apply loop later uses this
            // trimmed list, and the change happens even for entries that the GUID grouping drops
            // later.
            policy.RegistryOperations = policy.RegistryOperations.Where(r => r.IsValid).Select(r => r.Pretty()).ToList();

            // A policy with no operation in the current scope is rejected, so it is neither
            // applied nor recorded in the history.
            return policy.RegistryOperations.Any(r => r.Scope == (CommandOptions.Machine ? RegOperationScope.MACHINE : RegOperationScope.USER));
        }

        // This method assumes that the global lock has been acquired.
        private int LockedApplyGroupPolicies()
        {
            // The helper receives the options, so the hive it opens follows the machine or user
            // choice.
            using (RegistryHelper registryHelper = new RegistryHelper(CommandOptions))
            {
                // Open the user's registry hive.
                if (!registryHelper.IsValid)
                {
                    ErrorMessage = $"Failed to open registry hive of {Username}.";
                    return -9;
                }

                // Read the applied policy records.
                IList<Obrotro.Wem.AgentUtility.GroupPolicy.History.PolicyRecord> previousPolicies = registryHelper.GetAppliedPolicyHistory();

                // Compare the applied policies with the policies from input file.
                bool policyChanged = false;
                // The comparison depends on order: zipping pairs entries by position, so the same
                // two policies in swapped order count as a change. Only GUID and RevisionId are
                // compared.
                if(previousPolicies.Count != SortedPolicies.Count)
                {
                    policyChanged = true;
                }
                else
                {
                    foreach(var (Previous, Current) in previousPolicies.Zip(SortedPolicies, (a, b) => (a, b.Policy)))
                    {
                        if (Previous.GUID != Current.GUID || Previous.RevisionId != Current.RevisionId)
                        {
                            policyChanged = true;
                            break;
                        }
                    }
                }

                // The history is reported as it was read, before anything is removed.
                Results.Add(new JProperty("PreviousPolicies", JArray.FromObject(previousPolicies)));
                Results.Add(new JProperty("PolicyChanged", policyChanged));
                Results.Add(new JProperty("ForceUpdate", CommandOptions.Force));


                // With no change and no force, the registry is left untouched, every policy is
                // reported as Skipped, and the code is 0.
                if (!policyChanged && !CommandOptions.Force)
                {
                    Console.Error.WriteLine($"Policy not changed. Exit.");
                    Results.Add(new JProperty("ProcessedPolicies", JArray.FromObject(SortedPolicies.Select(p => new { IdObject = p.Policy.IdObject, GUID = p.Policy.GUID, RevisionId = p.Policy.RevisionId, Status = "Skipped" }))));
                    return 0;
                }

                // Remove previously changed registry values. 
                foreach (var val in registryHelper.GetCreatedRegistryValues())
                {
                    if (!registryHelper.RemoveValue(val.Key, val.Value))
                    {
                        ErrorMessage = $"Unable to remove old registry value {val.Value} at {val.Key}";
                        return -10;
                    }
                }
                // Remove history record from registry.
                if (!registryHelper.RemovePreviousHistory())
                {
                    ErrorMessage = $"Unable to remove previous history from registry.";
                    return -11;
                }

                // Apply new policies.
                // List of successfully applied registry values. (Those values are saved to registry to determine the changes in the next iteration.)
                // We cannot get the actual values from the registry operations directly since it's could be a special value that requires extra operations (e.g. %AllUserNames%).
                List<Obrotro.Wem.AgentUtility.GroupPolicy.History.RegistryValueRecord> AppliedValues = new List<Obrotro.Wem.AgentUtility.GroupPolicy.History.RegistryValueRecord>();
                var failedPolicies = 0;
                var processedPolicies = new JArray();
                // A policy with errors does not stop the loop; later policies are still applied.
                foreach (var policy in SortedPolicies)
                {
                    Console.Error.WriteLine($"Processing policy {policy.Policy.GUID} version {policy.Policy.RevisionId}...");

                    var errors = new List<string>();

                    // The scope filter is applied again because the trimmed list can still hold
                    // operations for the other scope; operations run in IdOperation order.
                    foreach (var operation in policy.Policy.RegistryOperations.Where(r => r.Scope == (CommandOptions.Machine ? RegOperationScope.MACHINE : RegOperationScope.USER)).OrderBy(r => r.IdOperation))
                    {
                        switch (operation.Action)
                        {
                            case RegOperationAction.CREATE_KEY:
                                if (!registryHelper.CreateKey(operation.Key))
                                {
                                    errors.Add($"Cannot create registry key {operation.Key}");
                                }
                                break;
                            case RegOperationAction.DELETE_KEY:
                                if (registryHelper.RemoveKey(operation.Key))
                                {
                                    // The "\\" suffix limits the match to subkeys: deleting key
                                    // "A\B" drops records under "A\B" and "A\B\C" but not "A\B2";
                                    // comparisons ignore case.
                                    AppliedValues.RemoveAll((val) => val.Key.Equals(operation.Key, StringComparison.OrdinalIgnoreCase) || val.Key.StartsWith(operation.Key + "\\", StringComparison.OrdinalIgnoreCase));
                                }
                                else
                                {
                                    errors.Add($"Cannot remove registry key {operation.Key}");
                                }
                                break;
                            case RegOperationAction.DELETE_VALUE:
                                if (registryHelper.RemoveValue(operation.Key, operation.Value))
                                {
                                    AppliedValues.RemoveAll((val) => val.Key.Equals(operation.Key, StringComparison.OrdinalIgnoreCase) && val.Value.Equals(operation.Value, StringComparison.OrdinalIgnoreCase));
                                }
                                else
                                {
                                    errors.Add($"Cannot remove registry value {operation.Value} at {operation.Key}");
                                }
                                break;
                            case RegOperationAction.DELETE_ALL_VALUES:
                                // A key with no values, or a null result, is treated as nothing to
                                // do and adds no error.
                                string[] values = registryHelper.GetAllValues(operation.Key);
                                if (values != null && values.Length > 0)
                                {
                                    foreach (string regValue in values)
                                    {
                                        if (registryHelper.RemoveValue(operation.Key, regValue))
                                        {
                                            AppliedValues.RemoveAll((val) => val.Key.Equals(operation.Key, StringComparison.OrdinalIgnoreCase) && val.Value.Equals(regValue, StringComparison.OrdinalIgnoreCase));
                                        }
                                        else
                                        {
                                            errors.Add($"Attempts to delete the registry value {regValue} under {operation.Key} failed while performing the Delete all values action.");
                                        }
                                    }
                                }
                                break;
                            case RegOperationAction.UPDATE:
                                object regData = null;
                                string regKind = null;

                                try
                                {
                                    // The regData is only used in extra operation for special value such as %AllUserNames%.
                                    // Set it to null for other values. 
                                    regData = operation.GetValue(out regKind);
                                }
                                catch (Exception e)
                                {
                                    Console.Error.WriteLine(e);
                                    break;
                                }

                                if (registryHelper.SetValue(operation.Key, operation.Value, regKind, regData))
                                {
                                    // The old record is removed before the new one is added, so a
                                    // value set by several operations or policies is listed once.
                                    AppliedValues.RemoveAll((val) => val.Key.Equals(operation.Key, StringComparison.OrdinalIgnoreCase) && val.Value.Equals(operation.Value, StringComparison.OrdinalIgnoreCase));
                                    AppliedValues.Add(new Obrotro.Wem.AgentUtility.GroupPolicy.History.RegistryValueRecord()
                                    {
                                        Key = operation.Key,
                                        Value = operation.Value
                                    });
                                }
                                else
                                {
                                    errors.Add($"Cannot set registry value {operation.Value} at {operation.Key}.");
                                }
                                break;
                        }
                    }

                    // One failed operation is enough to mark the whole policy as Failed, and its
                    // error texts are added to its result entry.
                    var status = errors.Any() ? "Failed" : "Succeeded";
                    var record = JObject.FromObject(new { IdObject = policy.Policy.IdObject, GUID = policy.Policy.GUID, RevisionId = policy.Policy.RevisionId, Status = status });
                    if (status == "Failed")
                    {
                        failedPolicies++;
                        record.Add(new JProperty("Errors", JArray.FromObject(errors)));
                    }

                    processedPolicies.Add(record);
                }

                Results.Add(new JProperty("ProcessedPolicies", processedPolicies));

                // The value list is saved even when some policies failed, so the next run can
                // still remove everything this run wrote.
                if (!registryHelper.SaveCreatedRegistryValues(AppliedValues))
                {
                    ErrorMessage = $"Cannot save new registry values.";
                    return -13;
                }

                // The history is saved in SortedPolicies order, which is the order the next run
                // zips against.
                if (!registryHelper.SaveCurrentPolicies(SortedPolicies.Select(p => new Obrotro.Wem.AgentUtility.GroupPolicy.History.PolicyRecord() { GUID = p.Policy.GUID, RevisionId = p.Policy.RevisionId }).ToList()))
                {
                    ErrorMessage = $"Cannot save current group policies.";
                    return -14;
                }


                // Zero means every policy succeeded; a positive number counts the failed ones.
                return failedPolicies;
            }
        }


    }
}
