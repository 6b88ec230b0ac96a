/*
 * Reads and writes registry keys, values and access rules beneath one root chosen from the
 * options: the local machine hive, or one user's hive under HKEY_USERS. Two bookkeeping keys hold
 * lists of JSON records as REG_SZ values named 0, 1, 2 and so on. The Get methods read those lists
 * back in order, and the Save methods wipe and rewrite them through RemoveKey and SetValue. Most
 * methods catch exceptions, print them and report failure as false or null rather than throwing.
 */
using Obrotro.Wem.AgentUtility.GroupPolicy.History;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Obrotro.Wem.AgentUtility.GroupPolicy.Helpers
{
    public class RegistryHelper : IDisposable
    {
        /// <summary>
        /// Every path in this class is relative to this key; it is null when the named user has no
        /// hive under HKEY_USERS.
        /// </summary>
        private RegistryKey _root;

        /// <summary>
        /// Each bookkeeping key stores one JSON record per value, and the value names are the
        /// zero-based list indexes.
        /// </summary>
        private const string AppliedPolicyHistoryKey = @"SOFTWARE\Obrotro\WEM\AgentGroupPolicyUtility\AppliedPolicyHistory";

        private const string CreatedRegistryValuesKey = @"SOFTWARE\Obrotro\WEM\AgentGroupPolicyUtility\CreatedRegistryValues";

        public RegistryHelper(Options options)
        {
            CommandOptions = options;
            CreateRoot();
        }

        public Options CommandOptions { get; set; }

        public RegistryKey Root { get { return _root; } }

        /// <summary>
        /// Check this before using any other member, because every method dereferences Root without
        /// a null test.
        /// </summary>
        public bool IsValid { get { return _root != null; } }

        private void CreateRoot()
        {
            if (CommandOptions.Machine)
            {
                _root = Registry.LocalMachine;
            }
            else
            {
                // The key is opened writable because the create, set, remove and access-rule
                // methods all write beneath it.
                _root = Registry.Users.OpenSubKey(CommandOptions.User, true);
            }
        }

        /// <summary>
        /// Only drops the reference, after which IsValid is false.
        /// </summary>
        public void Dispose()
        {
            _root = null;
        }

        public IList<PolicyRecord> GetAppliedPolicyHistory()
        {
            List<PolicyRecord> policies = new List<PolicyRecord>();

            using (RegistryKey subKey = Root.OpenSubKey(AppliedPolicyHistoryKey))
            {
                if (subKey != null)
                {
                    // Reads indexes upward until the first missing value, so a gap hides later
                    // records: with values 0, 1 and 3 present, only 0 and 1 are returned.
                    for (int i = 0; ; i++)
                    {
                        object valueObj = subKey.GetValue(i.ToString());

                        if (valueObj == null)
                        {
                            break;
                        }
                        else
                        {
                            // A record that throws while parsing, or fails IsValidRecord, is
                            // skipped, and reading goes on with the next index.
                            try
                            {
                                PolicyRecord p = JsonConvert.DeserializeObject<PolicyRecord>(valueObj as string);
                                if (PolicyRecord.IsValidRecord(p))
                                {
                                    policies.Add(p);
                                }
                            }
                            catch (Exception e)
                            {
                                Console.Error.WriteLine(e);
                            }
                        }
                    }
                }
            }
            return policies;
        }

        public IList<RegistryValueRecord> GetCreatedRegistryValues()
        {
            List<RegistryValueRecord> values = new List<RegistryValueRecord>();

            using (RegistryKey valuesKey = Root.OpenSubKey(CreatedRegistryValuesKey))
            {
                if (valuesKey != null)
                {
                    // Same index walk and skipping rules as GetAppliedPolicyHistory.
                    for (int i = 0; ; i++)
                    {
                        object valueObj = valuesKey.GetValue(i.ToString());

                        if (valueObj == null)
                        {
                            break;
                        }
                        else
                        {
                            try
                            {
                                RegistryValueRecord s = JsonConvert.DeserializeObject<RegistryValueRecord>(valueObj as string);
                                if (RegistryValueRecord.IsValidRecord(s))
                                {
                                    values.Add(s);
                                }
                            }
                            catch (Exception e)
                            {
                                Console.Error.WriteLine(e);
                            }
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// An empty key returns true without deleting anything, so the root itself is never
        /// removed. Success is judged by whether the key is gone afterwards, so a key that was
        /// already absent also counts as removed.
        /// </summary>
        public bool RemoveKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return true;
            }

            try
            {
                Root.DeleteSubKeyTree(key, false);
            }
            catch
            {
            }

            using (RegistryKey subKey = Root.OpenSubKey(key))
            {
                return subKey == null;
            }
        }

        /// <summary>
        /// A missing key counts as success; otherwise the result is whether the value is absent
        /// after the delete attempt.
        /// </summary>
        public bool RemoveValue(string key, string value)
        {
            using (RegistryKey subKey = Root.OpenSubKey(key, true))
            {
                if (subKey == null)
                {
                    return true;
                }

                try
                {
                    subKey.DeleteValue(value, false);
                }
                catch
                {
                }
                return subKey.GetValue(value) == null;
            }
        }

        /// <summary>
        /// Returns null both for a missing key and for any error, so callers cannot tell these
        /// apart.
        /// </summary>
        public string[] GetAllValues(string key)
        {
            try
            {
                using (var subKey = Root.OpenSubKey(key, false))
                {
                    if (subKey == null)
                    {
                        return null;
                    }
                    return subKey.GetValueNames();
                }
            }
            catch
            {

            }
            return null;
        }

        public bool CheckValueExist(string key, string value)
        {
            try
            {
                using (var subKey = Root.OpenSubKey(key, false))
                {
                    if (subKey == null)
                    {
                        return false;
                    }
                    if (subKey.GetValue(value) == null)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so if the first removal fails the second key is left
        /// untouched.
        /// </summary>
        public bool RemovePreviousHistory()
        {
            return RemoveKey(AppliedPolicyHistoryKey) && RemoveKey(CreatedRegistryValuesKey);
        }

        /// <summary>
        /// CreateSubKey also opens an existing key, so an existing key returns true.
        /// </summary>
        public bool CreateKey(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return true;
                }
                using (RegistryKey subKey = Root.CreateSubKey(key))
                {
                    return subKey != null;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            return false;
        }

        /// <summary>
        /// valueData must already have the CLR type that matches valueType: string for SZ and
        /// EXPAND_SZ, byte[] for BINARY, string[] for MULTI_SZ. A wrong type, or an unknown
        /// valueType, throws inside the try and yields false. The result of CreateKey is not
        /// checked; the null test after OpenSubKey covers a key that could not be made.
        /// </summary>
        public bool SetValue(string key, string value, string valueType, object valueData)
        {
            try
            {
                CreateKey(key);

                using (RegistryKey subKey = Root.OpenSubKey(key, true))
                {
                    if (subKey == null)
                    {
                        return false;
                    }
                    // This delete runs before the switch, so a failed cast or an unsupported type
                    // leaves the old value removed.
                    RemoveValue(key, value);
                    switch (valueType)
                    {
                        case "REG_SZ":
                            subKey.SetValue(value, (string)valueData, RegistryValueKind.String);
                            break;
                        case "REG_EXPAND_SZ":
                            subKey.SetValue(value, (string)valueData, RegistryValueKind.ExpandString);
                            break;
                        case "REG_BINARY":
                            subKey.SetValue(value, (byte[])valueData, RegistryValueKind.Binary);
                            break;
                        case "REG_DWORD":
                        case "REG_DWORD_LITTLE_ENDIAN":
                            // The value is read as unsigned and then reinterpreted: 4294967295
                            // becomes the int -1, which is stored as the DWORD 0xFFFFFFFF. A
                            // negative input overflows ToUInt32 and returns false.
                            subKey.SetValue(value, unchecked((int)Convert.ToUInt32(valueData)), RegistryValueKind.DWord);
                            break;
                        case "REG_QWORD":
                        case "REG_QWORD_LITTLE_ENDIAN":
                            subKey.SetValue(value, unchecked((long)Convert.ToUInt64(valueData)), RegistryValueKind.QWord);
                            break;
                        case "REG_MULTI_SZ":
                            subKey.SetValue(value, (string[])valueData, RegistryValueKind.MultiString);
                            break;
                        default:
                            throw new NotSupportedException("Unsupported registry value type " + valueType);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            return false;
        }

        /// <summary>
        /// Clears the whole key first and writes nothing if that fails. A failed write sets the
        /// result to false, but later records are still written, and the gap it leaves stops
        /// GetCreatedRegistryValues at that index. An empty list leaves the key absent, which reads
        /// back as an empty list.
        /// </summary>
        public bool SaveCreatedRegistryValues(IList<RegistryValueRecord> newValues)
        {
            try
            {
                var result = RemoveKey(CreatedRegistryValuesKey);
                if (!result)
                {
                    return false;
                }
                var index = 0;
                var success = true;
                foreach (var p in newValues)
                {
                    if (!SetValue(CreatedRegistryValuesKey, index.ToString(), "REG_SZ", JsonConvert.SerializeObject(p, Formatting.None)))
                    {
                        success = false;
                    }
                    index++;
                }

                return success;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Same wipe-then-rewrite steps as SaveCreatedRegistryValues, applied to the policy history
        /// key.
        /// </summary>
        public bool SaveCurrentPolicies(IList<PolicyRecord> currentPolicies)
        {
            try
            {
                var result = RemoveKey(AppliedPolicyHistoryKey);
                if (!result)
                {
                    return false;
                }
                var index = 0;
                var success = true;
                foreach (var p in currentPolicies)
                {
                    if (!SetValue(AppliedPolicyHistoryKey, index.ToString(), "REG_SZ", JsonConvert.SerializeObject(p, Formatting.None)))
                    {
                        success = false;
                    }
                    index++;
                }

                return success;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Works in two commits. The first turns off inheritance and copies the inherited rules in
        /// as explicit ones. The second adds the given rules, where SetAccessRule replaces existing
        /// rules with the same identity and allow or deny type. If the second commit fails,
        /// inheritance stays off.
        /// </summary>
        public bool SetRegistryAccessRules(string key, IList<RegistryAccessRule> rules)
        {
            using (RegistryKey subKey = Root.OpenSubKey(key, true))
            {
                if(subKey == null)
                {
                    return false;
                }
                RegistrySecurity ACL = subKey.GetAccessControl();
                ACL.SetAccessRuleProtection(true, true);
                try
                {
                    subKey.SetAccessControl(ACL);
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                    return false;
                }

                // The ACL is read again so the rules copied in by the first commit are present
                // before the new ones are applied.
                ACL = subKey.GetAccessControl();
                foreach (var rule in rules)
                {
                    ACL.SetAccessRule(rule);
                }
                try
                {
                    subKey.SetAccessControl(ACL);
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Makes the subkey's explicit rules follow the root key's rules and turns off inheritance.
        /// The root's rule identities are collected as SID strings so they can be compared with the
        /// subkey's.
        /// </summary>
        public bool ResetRegistryAccessRule(string key)
        {
            using (RegistryKey subKey = Root.OpenSubKey(key, true))
            {
                if (subKey == null)
                {
                    return false;
                }
                RegistrySecurity parentACL = Root.GetAccessControl();
                RegistrySecurity subKeyACL = subKey.GetAccessControl();
                IList<string> parentSids = new List<string>();
                foreach (RegistryAccessRule rule in parentACL.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    parentSids.Add(rule.IdentityReference.Value);
                }
                // Passing false drops the inherited rules rather than copying them, leaving only
                // the explicit ones for the loops below.
                subKeyACL.SetAccessRuleProtection(true, false);
                foreach (RegistryAccessRule rule in subKeyACL.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    if (!parentSids.Contains(rule.IdentityReference.Value))
                    {
                        subKeyACL.PurgeAccessRules(rule.IdentityReference);
                    }
                }
                // ResetAccessRule removes that identity's existing entries before adding the
                // root's rule.
                foreach (RegistryAccessRule rule in parentACL.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                {
                    subKeyACL.ResetAccessRule(rule);
                }

                try
                {
                    subKey.SetAccessControl(subKeyACL);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return false;
                }
                return true;
            }
        }
    }
}
