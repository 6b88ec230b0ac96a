/*
 * Looks up facts about the machine, the signed-in user and directory accounts through
 * System.DirectoryServices LDAP and WinNT paths, AccountManagement principals, WMI and the
 * Netapi32 join API. Many public methods build their answer in a local and swallow exceptions.
 * They hand back whatever was collected through an out or ref parameter, and a bool reports
 * whether every step succeeded. LDAP lookups keyed by a NetBIOS domain name first turn it into a
 * naming context with GetADNamingContextFromNetbiosDomainName, which scans the crossRef entries of
 * the Partitions container, as the other name mappers do. Group membership is expanded recursively
 * for WinNT and AD groups. Account strings are mostly written as DOMAIN\name with the domain
 * upper-cased and the name lower-cased, so plain List.Contains checks remove duplicates.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Security.Principal;

using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Holds no instance state; the only shared state is the thread-static set of AD groups under
    /// expansion, so calls on different threads never see each other's recursion chain.
    /// </summary>
    public static class DirectoryServicesHelper
    {
        /// <summary>
        /// With a null server this asks about the local machine; the name buffer it hands back
        /// belongs to the Netapi32 allocator and must be released with NetApiBufferFree, and a
        /// non-zero return value is an error code.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NetGetJoinInformation(string server, out IntPtr domainOrWorkgroupName, out NetJoinStatus status);

        /// <summary>
        /// Releases a buffer allocated by a Netapi32 call; GetComputerDomainInformation calls it
        /// from a finally block so the buffer is freed whether or not the join query succeeded.
        /// </summary>
        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        // Groups whose members are being expanded further up the current thread's call chain.
        [ThreadStatic]
        private static HashSet<string> adGroupsInProgress;

        /// <summary>
        /// Makes a caller value match literally inside an LDAP search filter by replacing each
        /// filter metacharacter with a backslash and its two hex digits, so "a*b" becomes "a\2ab"
        /// and "x(y)" becomes "x\28y\29". Null and empty input come back unchanged. Each search
        /// here that puts a caller value into a filter passes it through this method first.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            StringBuilder escaped = new StringBuilder(value.Length);
            // Each input character is visited once, so the backslashes written by the escapes are
            // not escaped a second time, and the output is at most three times the input length.
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Gets the current ad site.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool GetCurrentADSiteName(ref string SiteName)
        {
            // Starts true and is cleared only by an exception; SiteName is overwritten in every
            // case, with the empty string when the lookup fails.
            bool retVal = true;
            string tempSiteName = string.Empty;
            try
            {
                // GetComputerSite throws when the computer is not in a domain or its site cannot
                // be determined; the catch maps that to false.
                tempSiteName = System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.GetComputerSite().Name;
            }
            catch (Exception)
            {
                retVal = false;
            }
            SiteName = tempSiteName;
            return retVal;
        }

        /// <summary>
        /// Get the Loggedin windows user domain distinguished name
        /// </summary>
        /// <param name="OUName"></param>
        /// <returns></returns>
        public static bool GetCurrentUserDN(ref string OUName)
        {
            bool retVal = true;
            string tempOUName = string.Empty;
            try
            {
                // DistinguishedName can come back null or empty without an exception, and this
                // method still returns true in that case; TryGetCurrentUserDN adds that check.
                tempOUName = UserPrincipal.Current.DistinguishedName;
            }
            catch(Exception)
            {
                retVal = false;
            }
            OUName = tempOUName;
            return retVal;
        }

        /// <summary>
        /// As GetCurrentUserDN, but also false when no DN was returned (a local account).
        /// </summary>
        public static bool TryGetCurrentUserDN(out string OUName)
        {
            OUName = null;
            // The ref call overwrites OUName in every case, so after a failed lookup the caller
            // sees the empty string set by GetCurrentUserDN, not null.
            return GetCurrentUserDN(ref OUName) && !string.IsNullOrEmpty(OUName);
        }

        /// <summary>
        /// As GetCurrentADSiteName, but also false when no site name was returned.
        /// </summary>
        public static bool TryGetCurrentAdSiteName(out string SiteName)
        {
            SiteName = null;
            // Short-circuit evaluation tests for an empty name only after the lookup itself
            // succeeded; on failure SiteName holds the empty string written by
            // GetCurrentADSiteName.
            return GetCurrentADSiteName(ref SiteName) && !string.IsNullOrEmpty(SiteName);
        }

        public static bool GetCurrentForestName(out string forest)
        {
            // Stays false unless a forest object is obtained; every exception is swallowed, and
            // forest is then the empty string.
            bool result = false;
            string forestName = string.Empty;
            try
            {
                // Forest holds a directory context, so it is disposed as soon as its Name has been
                // read.
                using (System.DirectoryServices.ActiveDirectory.Forest currentForest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest())
                {
                    if (currentForest != null)
                    {
                        forestName = currentForest.Name;
                        result = true;
                    }
                }
            }
            catch
            {
               
            }
            forest = forestName;
            return result;
        }


        public static bool GetComputerFQDN(out string fqdn)
        {
            // The out value joins the NetBIOS machine name and the DNS name of the computer's
            // domain. For example, machine HOST1 in domain ad.local gives HOST1.ad.local. Any
            // failure leaves it empty and returns false.
            bool retVal = false;
            string retFQDN = string.Empty;
            try
            {
                using (System.DirectoryServices.ActiveDirectory.Domain currentM_Domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain())
                {
                    if(currentM_Domain != null)
                    {
                        retFQDN = Environment.MachineName + @"." + currentM_Domain.Name; 
                        retVal = true;
                    }
                }
            }
            catch
            {
                
            }
            fqdn = retFQDN;
            return retVal;
        }
        /// <summary>
        /// Determines whether the specified current tenant domain is a.d domain.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool isCurrentDomainAD()
        {
            // True exactly when GetCurrentForest returns a forest. Any exception, whether the
            // machine is not joined or no domain controller answers, gives false, which is why
            // isCurrentADDomainReachable can delegate here. Each call makes a fresh directory
            // query.
            bool rVal = false;
            try
            {
                using (System.DirectoryServices.ActiveDirectory.Forest currentForest = System.DirectoryServices.ActiveDirectory.Forest.GetCurrentForest())
                {
                    if (currentForest != null)
                    {
                        rVal = true;
                    }
                }

            }
            catch (Exception)
            {
                rVal = false;
            }

            return rVal;

        }
        /// <summary>
        /// Determines whether the specified current tenant domain is a.d domain.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool isCurrentADDomainReachable()
        {
            // Performs no check of its own; the result is the same forest lookup as
            // isCurrentDomainAD, repeated on every call.
            return isCurrentDomainAD();
        }

        /// <summary>
        /// Decides membership by comparing the group's objectSid with each SID in the user's
        /// tokenGroups. That attribute lists transitive security group memberships, so nesting
        /// through other groups counts. Nothing is caught: a missing objectSid or a failed refresh
        /// throws to the caller.
        /// </summary>
        public static bool IsActiveDirectoryMember(DirectoryEntry group, DirectoryEntry user)
        {
            SecurityIdentifier groupSid = new SecurityIdentifier((byte[])group.Properties["objectSid"].Value, 0);
            // tokenGroups is a constructed attribute that is not in the normal property cache; it
            // has to be requested by name before the loop below can read it.
            user.RefreshCache(new string[] { "tokenGroups" });
            foreach (object token in user.Properties["tokenGroups"])
            {
                if (new SecurityIdentifier((byte[])token, 0).Equals(groupSid)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Check if NT User Exist
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="DomainName"></param>
        /// <returns></returns>
        public static bool IsAValidNtUser(string UserName, string DomainName)
        {
            // Binds to the WinNT provider for the given domain or machine name and looks for a
            // direct child of class user; the provider, not this code, decides how the name is
            // matched.
            bool rVal = false;
            try
            {
                using (DirectoryEntry de = new DirectoryEntry("WinNT://" + DomainName))
                {
                    // Find throws when no such child exists, so the not-found case ends in the
                    // empty catch and returns false, as does an unknown or unreachable domain.
                    if (de.Children.Find(UserName, "user") != null)
                    {
                        rVal = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return rVal;
        }

        /// <summary>
        /// Check if NT Group Exist
        /// </summary>
        /// <param name="GroupName"></param>
        /// <param name="DomainName"></param>
        /// <returns></returns>
        public static bool IsAValidNTGroup(string GroupName, string DomainName)
        {
            bool rVal = false;
            try
            {
                using (DirectoryEntry de = new DirectoryEntry("WinNT://" + DomainName))
                {
                    // Same lookup as IsAValidNtUser but with the Group schema class, so a user
                    // that shares the name does not match.
                    if (de.Children.Find(GroupName, "Group") != null)
                    {
                        rVal = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return rVal;
        }

        /// <summary>
        /// Get NT User groups
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="DomainName"></param>
        /// <param name="NTUserGroups"></param>
        /// <returns></returns>
        public static bool GetNTUserGroups(string UserName, string DomainName, out List<string> NTUserGroups)
        {
            // Stays true unless the bind or a single group entry fails. A failing group clears it,
            // but the loop goes on, so the list can be partial while the result is false.
            bool rVal = true;
            List<string> retVal = new List<string>();
            try
            {
                using (DirectoryEntry user = new DirectoryEntry(String.Format("WinNT://{0}/{1}", DomainName, UserName)))
                {
                    // Invokes the ADSI Groups method on the WinNT user object; it returns a COM
                    // collection whose items are wrapped one by one in a DirectoryEntry to read
                    // their path.
                    foreach (object group in (IEnumerable)user.Invoke("Groups", null))
                    {
                        try
                        {
                            using (DirectoryEntry GrpEntry = new DirectoryEntry(group))
                            {
                                // Turns the WinNT path into a backslash-separated string; only its
                                // last two segments are used, as domain and group name.
                                string smTAccountName = GrpEntry.Path.Replace("WinNT://", string.Empty).Replace('/', '\\');
                                ArrayList groupPath = new ArrayList();

                                foreach (string segment in (from part in smTAccountName .Split('\\') select part))
                                    groupPath.Add(segment);

                                string GroupName = string.Empty;
                                string DUserDomain = string.Empty;

                                if (groupPath.Count >= 2)
                                {
                                    DUserDomain = groupPath[groupPath.Count - 2].ToString();
                                    GroupName = groupPath[groupPath.Count - 1].ToString();
                                }

                                // Contains is case-sensitive, so the upper-case domain and
                                // lower-case name are what make two spellings of one group count
                                // as a duplicate.
                                if (!retVal.Contains(String.Format(@"{0}\{1}", DUserDomain.ToUpper(), GroupName.ToLower())))
                                    retVal.Add(String.Format(@"{0}\{1}", DUserDomain.ToUpper(), GroupName.ToLower()));
                            }
                        }
                        catch (Exception)
                        {
                            rVal = false;
                        }
                    }
                }

            }
            catch (Exception)
            {
                rVal = false;
            }
            NTUserGroups = retVal;
            return rVal;
        }

        /// <summary>
        /// Get NT User groups
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="DomainName"></param>
        /// <param name="NTUserGroups"></param>
        /// <returns></returns>
        public static bool GetNTUserGroupsSids(string UserName, string DomainName, out List<string> NTUserGroups)
        {
            // Walks the same WinNT Groups collection as GetNTUserGroups but returns each group's
            // SID string instead of its name, with the same partial list and false result on
            // errors.
            bool rVal = true;
            List<string> retVal = new List<string>();
            try
            {
                using (DirectoryEntry user = new DirectoryEntry(String.Format("WinNT://{0}/{1}", DomainName, UserName)))
                {
                    foreach (object group in (IEnumerable)user.Invoke("Groups", null))
                    {
                        try
                        {
                            using (DirectoryEntry GrpEntry = new DirectoryEntry(group))
                            {
                                string smTAccountName = GrpEntry.Path.Replace("WinNT://", string.Empty).Replace('/', '\\');

                                ArrayList groupPath = new ArrayList();

                                foreach (string segment in (from part in smTAccountName.Split('\\') select part)) 
                                    groupPath.Add(segment);

                                string Name = string.Empty, accountDomain = string.Empty; ;

                                if (groupPath.Count >= 2)
                                {
                                    accountDomain = groupPath[groupPath.Count - 2].ToString();
                                    Name = groupPath[groupPath.Count - 1].ToString();
                                }

                                // Builds DOMAIN\name in the same normalized form as
                                // GetNTUserGroups before asking UserSidHelper for its SID.
                                string accountName = string.Format(@"{0}\{1}", accountDomain.ToUpper(), Name.ToLower());
                                // A result equal to the account name itself is taken to mean the
                                // lookup did not resolve; the two checks below rely on that.
                                string accountSid = UserSidHelper.GetSidFromStringNtAccount(accountName);
                                // When the queried domain is this machine and the first lookup did
                                // not resolve, the name is retried with the prefix from
                                // TSLiteConstants.DOMAIN_MACHINE_NAME in place of the domain
                                // segment taken from the path.
                                if (accountSid.Equals(accountName, StringComparison.OrdinalIgnoreCase) && DomainName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                                {
                                    accountName = string.Format(@"{0}\{1}", TSLiteConstants.DOMAIN_MACHINE_NAME, Name.ToLower());
                                    accountSid = UserSidHelper.GetSidFromStringNtAccount(accountName);
                                }
                                // A group that still does not resolve is left out silently,
                                // without clearing the result flag.
                                if (accountSid.Equals(accountName, StringComparison.OrdinalIgnoreCase)) continue;

                                // Duplicates are removed by exact SID string, so a group reached
                                // twice appears once.
                                if (!retVal.Contains(accountSid)) retVal.Add(accountSid);

                            }
                        }
                        catch (Exception)
                        {
                            rVal = false;
                        }
                    }
                }

            }
            catch (Exception)
            {
                rVal = false;
            }
            NTUserGroups = retVal;
            return rVal;
        }

        /// <summary>
        /// Gets the NT group members.
        /// </summary>
        /// <param name="GroupName">Name of the group.</param>
        /// <param name="DomainName">Name of the domain.</param>
        /// <param name="NTGroupMembers">The nt group members.</param>
        /// <returns>
        /// True if GetNTGroupMembers successful
        /// </returns>
        public static bool GetNTGroupMembers(string GroupName, string DomainName, out List<string> NTGroupMembers)
        {
            // Returns the leaf accounts of a WinNT group. Each member that is itself a group is
            // expanded by a recursive call and only its members are merged. Other members are
            // added as DOMAIN\name in the normalized case. An error on a single member clears the
            // result, but the loop continues.
            bool rVal = true;
            List<string> retVal = new List<string>();
            try
            {
                using (DirectoryEntry group = new DirectoryEntry(String.Format("WinNT://{0}/{1}", DomainName, GroupName)))
                {
                    // Members is the ADSI method that enumerates the direct members of the group
                    // as COM objects.
                    foreach (object member in (IEnumerable)group.Invoke("Members"))
                    {
                        try
                        {
                            using (DirectoryEntry objchild = new DirectoryEntry(member))
                            {
                                string SMtAccountName = objchild.Path.Replace("WinNT://", string.Empty).Replace('/', '\\');
                                ArrayList mp = new ArrayList();
                                foreach (string segment in (from part in SMtAccountName.Split('\\') select part))
                                    mp.Add(segment);

                                string ChildName = string.Empty;
                                string ChildDomain = string.Empty;
                                if (mp.Count >= 2)
                                {
                                    ChildDomain = mp[mp.Count - 2].ToString();
                                    ChildName = mp[mp.Count - 1].ToString();
                                }

                                // Both branches below carry out the same steps; whether the
                                // member's domain is this machine does not change how it is
                                // handled.
                                if(string.Equals(ChildDomain, Environment.MachineName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // The group test costs a separate WinNT bind per member, made
                                    // against the member's own domain.
                                    if (IsAValidNTGroup(ChildName, ChildDomain))
                                    {
                                        List<string> LocalNTGroupMembers;
                                        // On failure the out list still holds what the nested call
                                        // collected, so its members are merged while the result is
                                        // marked false.
                                        if (!GetNTGroupMembers(ChildName, ChildDomain, out LocalNTGroupMembers))
                                        {
                                            rVal = false;
                                        }
                                        // Members of the nested group are appended only if absent,
                                        // so the result keeps its first-seen order.
                                        List<string> processingList = new List<string>(LocalNTGroupMembers);
                                        for (int x = 0; x <= processingList.Count - 1; x++)
                                        {
                                            if (!retVal.Contains(processingList[x]))
                                                retVal.Add(processingList[x]);
                                        }

                                    }
                                    else
                                    {
                                        if (!retVal.Contains(String.Format(@"{0}\{1}", ChildDomain.ToUpper(), ChildName.ToLower())))
                                            retVal.Add(String.Format(@"{0}\{1}", ChildDomain.ToUpper(), ChildName.ToLower()));
                                    }
                                }
                                else
                                {
                                    if (IsAValidNTGroup(ChildName, ChildDomain))
                                    {
                                        List<string> LocalNTGroupMembers;
                                        if (!GetNTGroupMembers(ChildName, ChildDomain, out LocalNTGroupMembers))
                                        {
                                            rVal = false;
                                        }
                                        List<string> processingList = new List<string>(LocalNTGroupMembers);
                                        for (int x = 0; x <= processingList.Count - 1; x++)
                                        {
                                            if (!retVal.Contains(processingList[x]))
                                                retVal.Add(processingList[x]);
                                        }
                                    }
                                    else
                                    {
                                        if (!retVal.Contains(String.Format(@"{0}\{1}", ChildDomain.ToUpper(), ChildName.ToLower())))
                                            retVal.Add(String.Format(@"{0}\{1}", ChildDomain.ToUpper(), ChildName.ToLower()));
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            rVal = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                rVal = false;
            }
            NTGroupMembers = retVal;
            return rVal;
        }

        /// <summary>
        /// Uses the AccountManagement API to list the SIDs of the user's authorization groups,
        /// which GetAuthorizationGroups expands through nested security groups. No exception from
        /// creating the context or finding the user is caught here; such exceptions reach the
        /// caller.
        /// </summary>
        public static bool GetCrossDomainsUserGroups(string userName, string domainName, out List<string> adUserGroups)
        {
            bool rVal = true;
            adUserGroups = new List<string>();
            using (var pc = new PrincipalContext(ContextType.Domain, domainName))
            {
                using (var user = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName,string.Format(@"{0}\{1}", domainName, userName)))
                {
                    if (user == null) return false;

                    using (var groups = user.GetAuthorizationGroups())
                    {
                        foreach (var group in groups)
                        {
                            // Only a NoMatchingPrincipalException raised while reading one group
                            // is handled. It marks the result false, and the loop moves on to the
                            // next group. Other exception types propagate, and each principal is
                            // disposed after its SID is read.
                            try
                            {
                                using (group)
                                {
                                    adUserGroups.Add(group.Sid.ToString());
                                }
                            }
                            catch (NoMatchingPrincipalException)
                            {
                                rVal = false;
                            }
                        }

                    }
                }
            }

            return rVal;
        }

        /// <summary>
        /// Finds a computer account through AccountManagement, returns its SID, and lists the SIDs
        /// from the object's tokenGroups. The result is true once the computer and its directory
        /// entry are found, even when no group SID could be read. Exceptions from the context or
        /// FindByIdentity reach the caller.
        /// </summary>
        public static bool GetDomainComputerSecurityGroups(string machine, string domain, out string computerSid, out List<string> groups)
        {
            computerSid = null;
            groups = new List<string>();
            using (var pc = new PrincipalContext(ContextType.Domain, domain))
            {
                // FindByIdentity is given the machine string without an identity type, so the API
                // accepts it in any of the identity formats it supports.
                using (var c = ComputerPrincipal.FindByIdentity(pc, machine))
                {
                    if (c == null) return false;
                    computerSid = c.Sid.Value;

                    // The underlying object is read as a DirectoryEntry so that tokenGroups, which
                    // the principal type does not expose, can be loaded.
                    var de = c.GetUnderlyingObject() as DirectoryEntry;
                    if (de == null) return false;

                    // tokenGroups has to be requested by name before it can be read; the byte
                    // arrays are then parsed one by one, and a SID that fails to parse is skipped
                    // without affecting the result.
                    de.RefreshCache(new[] { "tokenGroups" });

                    foreach (var sidBytes in de.Properties["tokenGroups"].Cast<byte[]>())
                    {
                        try
                        {
                            var securityId = new SecurityIdentifier(sidBytes, 0);
                            groups.Add(securityId.Value);
                        }
                        catch 
                        {
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Lists only the groups named in the user's memberOf attribute, which holds direct
        /// memberships. Each is turned into DOMAIN\name, with the domain taken from the group's own
        /// naming context. A user that is not found gives an empty list and true.
        /// </summary>
        public static bool GetActiveDirectoryUserGroups(string UserName, string DomainName, out List<string> ADUserGroups)
        {
            List<string> retVal = new List<string>();
            bool rVal = true;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        // The user name is trimmed and escaped before it goes into the filter, so
                        // surrounding spaces do not cause a miss.
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        // Restricting the loaded properties keeps the search result small; only
                        // memberOf is read from it.
                        queryForUser.PropertiesToLoad.Add("MemberOf");
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            int numberOfMemberships;
                            try
                            {
                                numberOfMemberships = foundUser.Properties["MemberOf"].Count;
                            }
                            catch (Exception)
                            {
                                numberOfMemberships = 0;
                            }

                            if (numberOfMemberships > 0)
                            {
                                for (int x = 0; x <= numberOfMemberships - 1; x++)
                                {
                                    try
                                    {
                                        // Each value is a group's distinguished name; its first
                                        // comma-separated part and its parent path are taken apart
                                        // below.
                                        string memberOfString = Convert.ToString(foundUser.Properties["MemberOf"][x]);
                                        // MiscUtils.Mid is given the string and the index of its
                                        // first comma; its result is what gets mapped to a NetBIOS
                                        // domain name.
                                        string StrImmediateParentNamingContext = MiscUtils.Mid(memberOfString, memberOfString.IndexOf(",", StringComparison.Ordinal));
                                        var verObj = memberOfString.Split(',');
                                        if (verObj[0] == null) continue;
                                        memberOfString = MiscUtils.Mid(verObj[0], 3);
                                        // The NetBIOS name comes from another RootDSE read and a
                                        // scan of the Partitions container, done once per
                                        // membership.
                                        var strDomainName = GetADNetbiosDomainNamefromNamingContext(StrImmediateParentNamingContext);
                                        // The group is then looked up by cn in that domain, and
                                        // the string returned by
                                        // GetActiveDirectoryGroupSamAccountName replaces the name
                                        // taken from the DN.
                                        memberOfString = GetActiveDirectoryGroupSamAccountName(memberOfString, strDomainName);

                                        // Stored as DOMAIN\name in the normalized case so that
                                        // repeats from different memberOf values collapse.
                                        if (!retVal.Contains(String.Format(@"{0}\{1}", strDomainName.ToUpper(), memberOfString.ToLower())))
                                            retVal.Add(String.Format(@"{0}\{1}", strDomainName.ToUpper(), memberOfString.ToLower()));
                                    }
                                    catch (Exception)
                                    {
                                        rVal = false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }
            ADUserGroups = retVal;
            return rVal;
        }

        /// <summary>
        /// Returns names for the SIDs in tokenGroupsGlobalAndUniversal, the constructed attribute
        /// that lists the user's transitive global and universal group memberships and leaves out
        /// domain-local groups. Unlike GetActiveDirectoryUserGroups, a user that is not found gives
        /// false.
        /// </summary>
        public static bool GetActiveDirectoryGlobalAndUniversalUserGroups(string UserName, string DomainName, out List<string> ADUserGroups)
        {
            bool rVal = true;
            var uniqueSidGroups = new HashSet<string>();
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            using (DirectoryEntry dEntry = foundUser.GetDirectoryEntry())
                            {
                                // Loaded by name because constructed attributes are computed only
                                // on request.
                                dEntry.RefreshCache(new[] { "tokenGroupsGlobalAndUniversal" });

                                IdentityReferenceCollection refCollection = new IdentityReferenceCollection();
                                // Every SID is parsed before any translation happens, so one
                                // malformed value throws to the outer catch and leaves the result
                                // list empty with false.
                                foreach (byte[] sid in dEntry.Properties["tokenGroupsGlobalAndUniversal"])
                                {
                                    refCollection.Add(new SecurityIdentifier(sid, 0));
                                }

                                try
                                {
                                    // With forceSuccess false, SIDs that cannot be mapped stay as
                                    // SecurityIdentifier entries. The list can therefore mix
                                    // DOMAIN\Name strings with S-1-... SID strings. Names keep the
                                    // case the translation gives, not the normalized case used
                                    // elsewhere in this class.
                                    IdentityReferenceCollection ntAccountRefCollection = refCollection.Translate(typeof(NTAccount), false);
                                    foreach (var ntAccountRef in ntAccountRefCollection)
                                    {
                                        uniqueSidGroups.Add(ntAccountRef.Value);
                                    }
                                }
                                catch (Exception)
                                {
                                    rVal = false;
                                }
                            }

                        }
                        else rVal = false;
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }
            // The HashSet removes duplicates but has no defined order, so callers cannot rely on
            // the order of the list.
            ADUserGroups = uniqueSidGroups.ToList();
            return rVal;
        }

        /// <summary>
        /// Same as GetActiveDirectoryGlobalAndUniversalUserGroups except that it reads tokenGroups,
        /// which also includes domain-local groups; it likewise returns a mix of names and
        /// untranslatable SID strings.
        /// </summary>
        public static bool GetActiveDirectoryAllUserGroups(string UserName, string DomainName, out List<string> ADUserGroups)
        {
            bool rVal = true;
            var uniqueSidGroups = new HashSet<string>();
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                 using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            using (DirectoryEntry dEntry = foundUser.GetDirectoryEntry())
                            {
                                dEntry.RefreshCache(new[] { "tokenGroups" });

                                IdentityReferenceCollection refCollection = new IdentityReferenceCollection();
                                foreach (byte[] sid in dEntry.Properties["tokenGroups"])
                                {
                                    refCollection.Add(new SecurityIdentifier(sid, 0));
                                }

                                try
                                {
                                    IdentityReferenceCollection ntAccountRefCollection = refCollection.Translate(typeof(NTAccount), false);
                                    foreach (var ntAccountRef in ntAccountRefCollection)
                                    {
                                        uniqueSidGroups.Add(ntAccountRef.Value);
                                    }
                                }
                                catch (Exception)
                                {
                                    rVal = false;
                                }
                            }

                        }
                        else rVal = false;
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }
            ADUserGroups = uniqueSidGroups.ToList();
            return rVal;
        }
        /// <summary>
        /// Returns the tokenGroups SIDs as strings without translating them. A value that fails to
        /// parse is skipped on its own and does not clear the result, while a user that is not
        /// found gives false.
        /// </summary>
        public static bool GetActiveDirectoryAllUserGroupsSIDs(string UserName, string DomainName, out List<string> ADUserGroups)
        {
            bool rVal = true;
            var uniqueSidGroups = new HashSet<string>();
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            using (DirectoryEntry dEntry = foundUser.GetDirectoryEntry())
                            {
                                dEntry.RefreshCache(new[] { "tokenGroups" });

                                foreach (byte[] sid in dEntry.Properties["tokenGroups"])
                                {
                                    try
                                    {
                                        var sec = new SecurityIdentifier(sid, 0);
                                        uniqueSidGroups.Add(sec.ToString());
                                    }
                                    catch 
                                    {
                                    }
                                }
                            }

                        }
                        else rVal = false;
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }
            ADUserGroups = uniqueSidGroups.ToList();
            return rVal;
        }

        /// <summary>
        /// Searches the computer's own domain for a computer account by name and returns its SID
        /// and the SIDs in its tokenGroups. It returns true only when the account is found and
        /// read; a search miss or any exception inside the try gives false. Getting the domain
        /// happens outside the try, so on a machine with no domain that exception reaches the
        /// caller.
        /// </summary>
        public static bool GetCurrentDomainComputerSecurityGroups(string machine, out string computerSid, out List<string> groups)
        {
            computerSid = null;
            groups = new List<string>();
            
            using (var cDomain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain())
            using (var cDomainEntry = cDomain.GetDirectoryEntry())
            using (var cDomainSearcher = new DirectorySearcher(cDomainEntry))
            {
                try
                {
                    // A computer's sAMAccountName ends in $, so PC01 is searched as
                    // (&(objectClass=computer)(SAMAccountName=PC01$)); the $ is appended after
                    // escaping.
                    cDomainSearcher.Filter = "(&(objectClass=computer)(SAMAccountName=" + EscapeLdapFilterValue(machine) + "$))";
                    var searchResults = cDomainSearcher.FindOne();

                    // The if governs the using block below, so the entry is opened only for a hit,
                    // and a null result falls through to false.
                    if(searchResults != null)
                    using (var de = searchResults.GetDirectoryEntry())
                    {
                        
                        // First takes the single objectSid value and throws when there is none.
                        // computerSid is set before tokenGroups is loaded, so a later failure can
                        // leave it filled while the method returns false.
                        var sidBytes = de.Properties["objectSid"].Cast<byte[]>().First();
                        computerSid = new System.Security.Principal.SecurityIdentifier(sidBytes, 0).Value;
                        de.RefreshCache(new[] { "tokenGroups" });

                        foreach (byte[] grpSidBytes in de.Properties["tokenGroups"].Cast<byte[]>())
                        {
                            try
                            {
                                var securityId = new SecurityIdentifier(grpSidBytes, 0);
                                groups.Add(securityId.Value);
                            }
                            catch
                            {
                            }
                        }

                        return true;
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the raw tokenGroups SIDs as an IdentityReferenceCollection for callers that
        /// translate or compare them themselves. The collection is handed out even after a failure,
        /// so a malformed SID leaves the entries parsed so far, with false.
        /// </summary>
        public static bool GetActiveDirectoryAllUserGroupsIRC(string UserName, string DomainName, out IdentityReferenceCollection ADUserGroups)
        {
            bool rVal = true;
            IdentityReferenceCollection refCollection = new IdentityReferenceCollection();

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            using (DirectoryEntry dEntry = foundUser.GetDirectoryEntry())
                            {
                                dEntry.RefreshCache(new[] { "tokenGroups" });

                                foreach (byte[] sid in dEntry.Properties["tokenGroups"])
                                {
                                    refCollection.Add(new SecurityIdentifier(sid, 0));
                                }
                            }
                        }
                        else rVal = false;
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }
            ADUserGroups = refCollection;
            return rVal;
        }


        /// <summary>
        /// Expands an AD group, found by cn in the given domain, into the DOMAIN\name of its leaf
        /// members, following nested groups through recursive calls. Only the direct values of the
        /// member attribute are read at each level. An error on a single member clears the result
        /// without stopping the loop.
        /// </summary>
        public static bool GetActiveDirectoryGroupMembers(string GroupName, string DomainName, out List<string> ADGroupMembers)
        {
            List<string> retVal = new List<string>();
            bool rVal = true;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        // The group is matched on cn, not sAMAccountName, so the caller's group
                        // name has to be the common name.
                        queryForUser.Filter = String.Format("(&(objectClass=group)(cn={0}))", EscapeLdapFilterValue(GroupName));
                        queryForUser.PropertiesToLoad.Add("member");
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            int numberOfMemberships;
                            try
                            {
                                numberOfMemberships = foundUser.Properties["member"].Count;
                            }
                            catch (Exception)
                            {
                                numberOfMemberships = 0;
                                rVal = false;
                            }

                            if (numberOfMemberships > 0)
                            {
                                for (int x = 0; x <= numberOfMemberships - 1; x++)
                                {
                                    try
                                    {
                                        // Each member value is a distinguished name; it is split
                                        // into its first part and its parent path the same way
                                        // GetActiveDirectoryUserGroups splits memberOf values.
                                        string memberString = Convert.ToString(foundUser.Properties["member"][x]);
                                        string StrImmediateParentNamingContext = MiscUtils.Mid(memberString, memberString.IndexOf(",", StringComparison.Ordinal));
                                        var verObj = memberString.Split(',');

                                        if (verObj[0] == null) continue;
                                        
                                        memberString = MiscUtils.Mid(verObj[0], 3);
                                        string strDomainName = GetADNetbiosDomainNamefromNamingContext(StrImmediateParentNamingContext);

                                        // A member that is itself a group is expanded recursively.
                                        // A group already being expanded further up the same
                                        // chain is skipped, so a nesting cycle ends there.
                                        if (IsAValidADGroup(memberString, strDomainName))
                                        {
                                            List<string> LocalADGroupMembers;
                                            // The key upper-cases both parts so that different
                                            // spellings of one group share an entry. The group
                                            // passed in by an outside caller is never added, so a
                                            // cycle that leads back to it expands it once more
                                            // before its nested key stops the chain.
                                            string nestedGroupKey = strDomainName.ToUpper() + "\\" + memberString.ToUpper();
                                            if (adGroupsInProgress == null) adGroupsInProgress = new HashSet<string>();
                                            // Add returning false means the group is already on
                                            // the current chain, so the member is skipped and
                                            // nothing of it is merged. A group reached by two
                                            // separate paths is still expanded twice, since keys
                                            // leave the set when their branch ends.
                                            if (!adGroupsInProgress.Add(nestedGroupKey)) continue;
                                            try
                                            {
                                                if (!GetActiveDirectoryGroupMembers(GetActiveDirectoryGroupSamAccountName(memberString, strDomainName), strDomainName, out LocalADGroupMembers))
                                                {
                                                    rVal = false;
                                                }
                                            }
                                            finally
                                            {
                                                // Removal in finally keeps the set holding only the
                                                // active chain even when the nested call throws;
                                                // otherwise a group would stay blocked for later
                                                // calls on the same thread.
                                                adGroupsInProgress.Remove(nestedGroupKey);
                                            }
                                            // The nested call assigns its out list on every path,
                                            // so the list can be merged even when that call
                                            // failed.
                                            List<string> processingList = new List<string>(LocalADGroupMembers);

                                            for (int xx = 0; xx <= processingList.Count - 1; xx++)
                                            {
                                                if (!retVal.Contains(processingList[xx]))
                                                    retVal.Add(processingList[xx]);
                                            }
                                        }
                                        else
                                        {
                                            // A non-group member gets its name from
                                            // GetActiveDirectoryUserSamAccountName, which searches
                                            // by cn. That method is called once for the check and
                                            // again for the add, so each new member costs two
                                            // searches.
                                            if (!retVal.Contains(String.Format(@"{0}\{1}", strDomainName.ToUpper(), GetActiveDirectoryUserSamAccountName(memberString, strDomainName).ToLower())))
                                                retVal.Add(String.Format(@"{0}\{1}", strDomainName.ToUpper(), GetActiveDirectoryUserSamAccountName(memberString, strDomainName).ToLower()));
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        rVal = false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }

            ADGroupMembers = retVal;
            return rVal;
        }

        /// <summary>
        /// Turns an LDAP or WinNT object path into DOMAIN\account. For LDAP it binds to the object,
        /// takes its cn, and maps the first path segment to a NetBIOS name. For WinNT it reads both
        /// parts straight from the path. Case is left as found.
        /// </summary>
        public static string GetSamAccountNamefromObjPath(string objFullPath)
        {
            string pathWithoutScheme = string.Empty;
            string Account = string.Empty;
            string Domain = string.Empty;
            int count;
            bool IsLDAPObject = false;

            // Only the exact upper-case prefixes are recognized; a path with neither leaves
            // pathWithoutScheme empty.
            if (objFullPath.StartsWith("LDAP://", StringComparison.Ordinal))
            {
                pathWithoutScheme = objFullPath.Substring(7);
                IsLDAPObject = true;
            }

            if (objFullPath.StartsWith("WinNT://", StringComparison.Ordinal))
            {
                pathWithoutScheme = objFullPath.Substring(8);
            }

            if (IsLDAPObject)
            {
                // Binding reads the object from the directory; if cn has several values, the loop
                // leaves the last one.
                var de = new DirectoryEntry(objFullPath);
                for (count = 0; count <= de.Properties["cn"].Count - 1; count++)
                {
                    Account = (System.String)de.Properties["cn"][count];
                }
                if(pathWithoutScheme.Split('/')[0] != null)
                {
                    Domain = GetADNetbiosDomainNamefromdnsName(pathWithoutScheme.Split('/')[0]);
                }
                return String.Format(@"{0}\{1}", Domain, Account); 
            }
            else
            {
                // If the machine name appears anywhere in a path of three or more segments, the
                // form domain/machine/account is assumed, and the machine segment is used as
                // the domain. This is a substring test, so a domain or account containing the
                // machine name also matches.
                if (pathWithoutScheme.ToUpper().IndexOf(Environment.MachineName.ToUpper(), StringComparison.Ordinal) >= 0 && pathWithoutScheme.Split('/').Length > 2)
                {
                    Domain = pathWithoutScheme.Split('/')[1];
                    Account = pathWithoutScheme.Split('/')[2];
                }
                else
                {
                    Domain = pathWithoutScheme.Split('/')[0];
                    Account = pathWithoutScheme.Split('/')[1];
                }
                return String.Format(@"{0}\{1}", Domain, Account);
            }
        }

        /// <summary>
        /// Handles paths the same way as GetSamAccountNamefromObjPath but returns a SID string. For
        /// LDAP the SID is read from the object's objectSid and is empty when that attribute is
        /// missing. For WinNT the parsed DOMAIN\account is resolved through UserSidHelper.
        /// </summary>
        public static string GetSidfromObjPath(string objFullPath)
        {
            string pathWithoutScheme = string.Empty;

            // ReSharper disable once NotAccessedVariable
            int count;
            // ReSharper disable once TooWideLocalVariableScope
            string Account, Domain;
            string SID = string.Empty;
            bool IsLDAPObject = false;

            if (objFullPath.StartsWith("LDAP://", StringComparison.Ordinal))
            {
                pathWithoutScheme = objFullPath.Substring(7);
                IsLDAPObject = true;
            }

            if (objFullPath.StartsWith("WinNT://", StringComparison.Ordinal))
            {
                pathWithoutScheme = objFullPath.Substring(8);
            }

            if (IsLDAPObject)
            {
                var de = new DirectoryEntry(objFullPath);
                for (count = 0; count <= de.Properties["objectSid"].Count - 1; count++)
                {
                    // The binary SID is converted to its S-1-... string form; with several values,
                    // the last one is returned.
                    SID = new SecurityIdentifier((System.Byte[])de.Properties["objectSid"][count], 0).ToString();
                }
                return SID;
            }

            if (pathWithoutScheme.ToUpper().IndexOf(Environment.MachineName.ToUpper(), StringComparison.Ordinal) >= 0 && pathWithoutScheme.Split('/').Length > 2)
            {
                Domain = pathWithoutScheme.Split('/')[1];
                Account = pathWithoutScheme.Split('/')[2];
            }
            else
            {
                Domain = pathWithoutScheme.Split('/')[0];
                Account = pathWithoutScheme.Split('/')[1];
            }
            // The result is not checked here, so whatever UserSidHelper returns for an unresolved
            // name is passed on.
            return UserSidHelper.GetSidFromStringNtAccount(String.Format(@"{0}\{1}", Domain, Account));

        }

        /// <summary>
        /// Searches the domain for a user whose cn equals UserCName and returns the cn value of the
        /// match, not its sAMAccountName; no match or any search error gives the empty string.
        /// </summary>
        public static string GetActiveDirectoryUserSamAccountName(string UserCName, string DomainName)
        {
            string retVal = string.Empty;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(cn={0}))", EscapeLdapFilterValue(UserCName));

                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            // The loop keeps the last value, which for the single-valued cn is the
                            // only one.
                            for (int x = 0; x <= foundUser.Properties["cn"].Count - 1; x++)
                            {
                                retVal = (string)foundUser.Properties["cn"][x];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Finds the user by sAMAccountName, unlike the cn lookups, and returns displayName. The
        /// name is escaped but not trimmed. A missing user or attribute gives the empty string.
        /// </summary>
        public static string GetActiveDirectoryFullUserName(string UserName, string DomainName)
        {
            string retVal = string.Empty;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            for (int x = 0; x <= foundUser.Properties["displayName"].Count - 1; x++)
                            {
                                retVal = (string)foundUser.Properties["displayName"][x];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same sAMAccountName search, returning givenName; empty when it is absent or the search
        /// fails.
        /// </summary>
        public static string GetActiveDirectoryUserFirstName(string UserName, string DomainName)
        {
            string retVal = string.Empty;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            for (int x = 0; x <= foundUser.Properties["givenName"].Count - 1; x++)
                            {
                                retVal = (string)foundUser.Properties["givenName"][x];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same sAMAccountName search, returning sn, the surname attribute; empty when it is absent
        /// or the search fails.
        /// </summary>
        public static string GetActiveDirectoryUserLastName(string UserName, string DomainName)
        {
            string retVal = string.Empty;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            for (int x = 0; x <= foundUser.Properties["sn"].Count - 1; x++)
                            {
                                retVal = (string)foundUser.Properties["sn"][x];
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Reads any attribute of a user found by sAMAccountName and formats it as a string
        /// according to its runtime type; for a multi-valued attribute the last value wins.
        /// </summary>
        public static string GetActiveDirectoryUserAttribute(string UserName, string DomainName, string userAttribute)
        {
            string retVal = string.Empty;
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            var modPropValue = new object();
                            for (int obIndex = 0; obIndex <= foundUser.Properties[userAttribute].Count - 1; obIndex++)
                            {
                                modPropValue = foundUser.Properties[userAttribute][obIndex];
                                // Numbers and booleans use their default ToString, so a
                                // large-integer attribute returned as long comes back as its
                                // decimal digits.
                                if (modPropValue is int || modPropValue is long || modPropValue is bool)
                                {
                                    retVal = modPropValue.ToString();
                                }
                                else if (modPropValue is DateTime)
                                {
                                    // The / in this custom pattern is the current culture's date
                                    // separator, so the text depends on the thread culture.
                                    retVal = ((DateTime)modPropValue).ToString(@"MM/dd/yyyy");
                                }
                                else if (modPropValue is byte[])
                                {
                                    // Byte arrays are decoded by attribute name: objectsid to its
                                    // S-1-... form, objectguid through the Guid constructor,
                                    // anything else as dash-separated hex; for example, bytes 0x0A
                                    // and 0xFF give 0A-FF.
                                    if (String.Compare(userAttribute, "objectsid", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        retVal = new SecurityIdentifier((byte[])modPropValue, 0).ToString();
                                    }
                                    else if (String.Compare(userAttribute, "objectguid", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        retVal = new Guid((byte[])modPropValue).ToString();
                                    }
                                    else
                                    {
                                        retVal = BitConverter.ToString((byte[])modPropValue);
                                    }
                                }
                                else
                                {
                                    // Any other type goes through a string cast; a value that is
                                    // not a string throws, and the catch returns what retVal held
                                    // before, which is empty for a single-valued attribute.
                                    retVal = (string)foundUser.Properties[userAttribute][obIndex];
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// Finds a printQueue object by CN in the given domain and returns one attribute cast to
        /// string, the last value if there are several; a non-string attribute, a miss or any error
        /// gives the empty string.
        /// </summary>
        public static string GetActiveDirectoryPrinterAttribute(string printerName, string domainName, string printerAttribute)
        {
            string retVal = string.Empty;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(domainName)))
            {
                using (DirectorySearcher queryForprinter = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree, PageSize = 1000 })
                {
                    try
                    {
                        queryForprinter.Filter = String.Format("(&(objectCategory=printQueue)(CN={0}))", EscapeLdapFilterValue(printerName));
                        SearchResult foundprinter = queryForprinter.FindOne();

                        if (foundprinter != null)
                        {
                            for (int x = 0; x <= foundprinter.Properties[printerAttribute].Count - 1; x++)
                            {
                                retVal = (string)foundprinter.Properties[printerAttribute][x];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Looks a group up by cn and returns its cn value, or empty when none is found;
        /// GetActiveDirectoryUserGroups and GetActiveDirectoryGroupMembers use this result as the
        /// group's name.
        /// </summary>
        public static string GetActiveDirectoryGroupSamAccountName(string GroupCName, string DomainName)
        {
            string retVal = string.Empty;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=group)(cn={0}))", EscapeLdapFilterValue(GroupCName));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            for (int x = 0; x <= foundUser.Properties["cn"].Count - 1; x++)
                            {
                                retVal = (string)foundUser.Properties["cn"][x];
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// True when a user with the trimmed sAMAccountName exists under the domain's naming
        /// context; search errors give false, but a failed naming-context lookup throws to the
        /// caller.
        /// </summary>
        public static bool IsAValidADUser(string UserName, string DomainName)
        {
            bool rVal = false;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        SearchResult foundUser = queryForUser.FindOne();
                        if (foundUser != null)
                        {
                            rVal = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return rVal;
        }

        /// <summary>
        /// True when a group with that cn exists; GetActiveDirectoryGroupMembers uses this test to
        /// decide whether to recurse into a member.
        /// </summary>
        public static bool IsAValidADGroup(string GroupName, string DomainName)
        {
            bool rVal = false;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=group)(cn={0}))", EscapeLdapFilterValue(GroupName));
                        SearchResult foundUser = queryForUser.FindOne();

                        if (foundUser != null)
                        {
                            rVal = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return rVal;
        }


        #region Helper Functions to Map Windows Domain Names

        /// <summary>
        /// Returns the NetBIOS name of the domain named in the RootDSE defaultNamingContext by
        /// finding its crossRef in the Partitions container, or empty when none matches. RootDSE is
        /// read outside any try, so with no reachable domain the exception reaches the caller.
        /// </summary>
        public static string GetDefaultADNetbiosDomainName()
        {
            string retVal = string.Empty;
            string RootDSENamingContext;
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
            {
                RootDSENamingContext = connection.Properties["defaultNamingContext"].Value.ToString();
                string RootDomainNamingContext = connection.Properties["rootDomainNamingContext"].Value.ToString();

                DirectoryEntry partitionRootEntry;
                if (RootDSENamingContext != RootDomainNamingContext)
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDomainNamingContext));
                }
                else
                {
                    partitionRootEntry = new DirectoryEntry(
                        String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDSENamingContext));
                }

                try
                {
                    // Each child is a crossRef; an entry lacking nCName or nETBIOSName throws on
                    // .Value.ToString() and is skipped by the inner catch.
                    foreach (DirectoryEntry partition in partitionRootEntry.Children)
                    {
                        try
                        {
                            // Both sides are upper-cased so the comparison ignores case; if
                            // several entries matched, the last one would win.
                            if (partition.Properties["nCName"].Value.ToString().ToUpper() == RootDSENamingContext.ToUpper())
                            {
                                retVal = partition.Properties["nETBIOSName"].Value.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps a naming context such as DC=ad,DC=local to the nETBIOSName of the crossRef whose
        /// nCName equals it, ignoring case, or empty when nothing matches. Used to name the domain
        /// of each group or member found by DN.
        /// </summary>
        public static string GetADNetbiosDomainNamefromNamingContext(string NamingContext)
        {
            string retVal = string.Empty;
            string RootDSENamingContext;
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
            {
                RootDSENamingContext = connection.Properties["defaultNamingContext"].Value.ToString();
                string RootDomainNamingContext = connection.Properties["rootDomainNamingContext"].Value.ToString();

                DirectoryEntry partitionRootEntry;
                if (RootDSENamingContext != RootDomainNamingContext)
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDomainNamingContext));
                }
                else
                {
                    partitionRootEntry = new DirectoryEntry(@"LDAP://CN=Partitions,CN=Configuration," + RootDSENamingContext);
                }

                try
                {
                    foreach (DirectoryEntry partition in partitionRootEntry.Children)
                    {
                        try
                        {
                            if (partition.Properties["nCName"].Value.ToString().ToUpper() == NamingContext.ToUpper())
                            {
                                retVal = partition.Properties["nETBIOSName"].Value.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps a DNS domain name such as ad.local to a NetBIOS name by comparing it with each
        /// crossRef's dnsRoot, ignoring case; empty when nothing matches.
        /// </summary>
        public static string GetADNetbiosDomainNamefromdnsName(string DNSName)
        {
            string retVal = string.Empty;
            string RootDSENamingContext;
            using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
            {
                RootDSENamingContext = connection.Properties["defaultNamingContext"].Value.ToString();
                string RootDomainNamingContext = connection.Properties["rootDomainNamingContext"].Value.ToString();

                DirectoryEntry partitionRootEntry;
                if (RootDSENamingContext != RootDomainNamingContext)
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDomainNamingContext));
                }
                else
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDSENamingContext));
                }

                try
                {
                    foreach (DirectoryEntry partition in partitionRootEntry.Children)
                    {
                        try
                        {
                            if (partition.Properties["dnsRoot"].Value.ToString().ToUpper() == DNSName.ToUpper())
                            {
                                retVal = partition.Properties["nETBIOSName"].Value.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reverse of GetADNetbiosDomainNamefromdnsName: the crossRef whose nETBIOSName matches,
        /// compared case-insensitively under the current culture, supplies its dnsRoot.
        /// </summary>
        public static string GetADDNSDomainNamefromNbtName(string NbtName)
        {
            string retVal = string.Empty;
            string RootDSENamingContext;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
            {
                RootDSENamingContext = connection.Properties["defaultNamingContext"].Value.ToString();
                string RootDomainNamingContext = connection.Properties["rootDomainNamingContext"].Value.ToString();

                DirectoryEntry partitionRootEntry;
                if (RootDSENamingContext != RootDomainNamingContext)
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDomainNamingContext));
                }
                else
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDSENamingContext));
                }

                try
                {
                    foreach (DirectoryEntry partition in partitionRootEntry.Children)
                    {
                        try
                        {
                            if (string.Equals(partition.Properties["nETBIOSName"].Value.ToString(), NbtName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                retVal = partition.Properties["dnsRoot"].Value.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        public static string GetADNamingContextFromNetbiosDomainName(string DomainName)
        {
            string retVal = string.Empty;
            string RootDSENamingContext;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
            {
                RootDSENamingContext = connection.Properties["defaultNamingContext"].Value.ToString();
                string RootDomainNamingContext = connection.Properties["rootDomainNamingContext"].Value.ToString();

                DirectoryEntry partitionRootEntry;
                if (RootDSENamingContext != RootDomainNamingContext)
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDomainNamingContext));
                }
                else
                {
                    partitionRootEntry = new DirectoryEntry(String.Format(@"LDAP://CN=Partitions,CN=Configuration,{0}", RootDSENamingContext));
                }

                try
                {
                    foreach (DirectoryEntry partition in partitionRootEntry.Children)
                    {
                        // The NetBIOS name is checked for null first, so crossRefs without one are
                        // passed over by the test rather than by an exception.
                        bool pNCNameValueNotNull = false;
                        try
                        {
                            if (partition.Properties["nETBIOSName"].Value != null) pNCNameValueNotNull = true;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            if (pNCNameValueNotNull)
                                if (String.Equals(partition.Properties["nETBIOSName"].Value.ToString(), DomainName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    retVal = partition.Properties["nCName"].Value.ToString();
                                }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Unlike the partition helpers, this method catches a failed RootDSE read and returns the
        /// empty string.
        /// </summary>
        public static string GetRootDSENamingContext()
        {
            string retValue;
            try
            {
                using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
                {
                    retValue = connection.Properties["defaultNamingContext"].Value.ToString();
                }
            }
            catch (Exception)
            {
                retValue = string.Empty;
            }
            return retValue;
        }

        /// <summary>
        /// Returns rootDomainNamingContext, the naming context of the forest root domain, or empty
        /// when RootDSE cannot be read.
        /// </summary>
        public static string GetRootDomainNamingContext()
        {
            string retValue;
            try
            {
                using (DirectoryEntry connection = new DirectoryEntry("LDAP://RootDSE"))
                {
                    retValue = connection.Properties["rootDomainNamingContext"].Value.ToString();
                }
            }
            catch (Exception)
            {
                retValue = string.Empty;
            }
            return retValue;
        }
        #endregion



        #region Helper functions to determine users AD primary groups


        /// <summary>
        /// Finds the user's primary group, which memberOf does not list. It joins the domain SID
        /// with the user's primaryGroupID and binds to the group through that SID. A missing
        /// attribute leaves the name empty with true; any exception gives false. The domain comes
        /// first in the parameter list.
        /// </summary>
        public static bool GetUserADPrimaryGroupSamAccountName(string DomainName, string UserName, out string UserADPrimaryGroup)
        {
            string tempUserADPrimaryGroup = string.Empty;
            bool rVal = true;

            using (DirectoryEntry connection = new DirectoryEntry("LDAP://" + GetADNamingContextFromNetbiosDomainName(DomainName)))
            {
                using (DirectorySearcher queryForUser = new DirectorySearcher(connection) { SearchScope = SearchScope.Subtree })
                {
                    try
                    {
                        queryForUser.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilterValue(UserName.Trim()));
                        queryForUser.PropertiesToLoad.Add("primaryGroupID");

                        SearchResult foundUser = queryForUser.FindOne();
                        if (foundUser != null)
                        {
                            // The search root is the domain head object, whose objectSid is the
                            // domain SID; AccountDomainSid of that SID is the same value.
                            var objSecurityIdentifier = new SecurityIdentifier((byte[])connection.Properties["objectSid"].Value, 0);
                            var domainSID = objSecurityIdentifier.AccountDomainSid.Value;

                            object propValue;
                            string groupId;

                            if (foundUser.Properties.PropertyNames != null)
                                foreach (string propName in (ICollection)foundUser.Properties.PropertyNames)
                                {
                                    // Property names in a SearchResult are returned in lower case,
                                    // so the name is compared without regard to case.
                                    if (string.Equals(propName, "primaryGroupID", StringComparison.OrdinalIgnoreCase))
                                    {
                                        propValue = foundUser.Properties[propName][0];
                                        groupId = propValue.ToString();

                                        if (!string.IsNullOrEmpty(groupId))
                                        {
                                            // For example, domain SID S-1-5-21-1-2-3 and
                                            // primaryGroupID 1105 give S-1-5-21-1-2-3-1105.
                                            string primaryGroup = string.Format("{0}-{1}", domainSID, groupId);

                                            // The <SID=...> form binds to an object by its SID, so
                                            // no search is needed to read its sAMAccountName.
                                            var sidObj = new DirectoryEntry(string.Format("LDAP://<SID={0}>", primaryGroup));
                                            tempUserADPrimaryGroup = sidObj.Properties["sAMAccountName"].Value.ToString();
                                        }
                                    }
                                }
                        }
                    }
                    catch (Exception)
                    {
                        rVal = false;
                    }
                }
            }

            UserADPrimaryGroup = tempUserADPrimaryGroup;
            return rVal;
        }
        #endregion

        /// <summary>
        /// Turns semicolon-separated DOMAIN\name lists into one list of normalized account names.
        /// Excluded users are added directly. Excluded groups are replaced by their expanded
        /// members, and the group names themselves are not added. Each entry is handled in its own
        /// try, so one bad entry clears the result without stopping the rest.
        /// </summary>
        public static bool GetExcludedAccountsList(bool ExcludeUsers, string ExcludedUsers, bool ExcludeGroups, string ExcludedGroups,
                                              out List<String> ExcludedAccounts)
        {
            List<String> retValue = new List<String>();
            bool rVal = true;
            try
            {
                if ((ExcludeUsers) && (!string.IsNullOrEmpty(ExcludedUsers)))
                {
                    foreach (var userDDomain in ExcludedUsers.Split(';'))
                    {
                        try
                        {
                            string thisDUserDomain;
                            if (userDDomain.IndexOf("\\", StringComparison.Ordinal) > 0)
                                thisDUserDomain = userDDomain.Substring(0, userDDomain.IndexOf("\\", StringComparison.Ordinal));
                            else
                                thisDUserDomain = string.Empty;

                            if (!string.IsNullOrEmpty(thisDUserDomain))
                            {
                                if (thisDUserDomain.ToUpper() == ".".ToUpper()) thisDUserDomain = Environment.MachineName;
                                string thisDUser = userDDomain.Substring(userDDomain.IndexOf("\\", StringComparison.Ordinal) + 1);

                                if ((!string.IsNullOrEmpty(thisDUser)) && (!retValue.Contains(String.Format(@"{0}\{1}", thisDUserDomain.ToUpper(), thisDUser.ToLower()))))
                                    retValue.Add(String.Format(@"{0}\{1}", thisDUserDomain.ToUpper(), thisDUser.ToLower()));
                            }
                        }
                        catch (Exception)
                        {
                            rVal = false;
                        }
                    }
                }

                if ((ExcludeGroups) && (!string.IsNullOrEmpty(ExcludedGroups)))
                    foreach (var groupDDomain in ExcludedGroups.Split(';'))
                    {
                        try
                        {
                            // Group entries follow the same rule: the text before the first
                            // backslash is the domain, it must be non-empty, and . means this
                            // machine.
                            string thisDGroupDomain = ((groupDDomain.IndexOf("\\", StringComparison.Ordinal) > 0) ? groupDDomain.Substring(0, groupDDomain.IndexOf("\\", StringComparison.Ordinal)) : string.Empty);
                            if (thisDGroupDomain != string.Empty)
                            {
                                if (string.Equals(thisDGroupDomain, ".", StringComparison.CurrentCultureIgnoreCase))
                                    thisDGroupDomain = Environment.MachineName;

                                var thisGroup = groupDDomain.Substring(groupDDomain.IndexOf("\\", StringComparison.Ordinal) + 1);
                                // An entry ending in a backslash has no group name and is skipped.
                                if (string.IsNullOrEmpty(thisGroup)) continue;
                                
                                //handle local group case
                                if ((string.Equals(thisDGroupDomain, Environment.MachineName, StringComparison.CurrentCultureIgnoreCase)) || (!isCurrentDomainAD()))
                                {
                                    // A group on this machine, or any group when no AD forest is
                                    // found, is expanded through the WinNT provider;
                                    // isCurrentDomainAD runs a forest lookup for each entry that
                                    // is not on this machine.
                                    List<string> LocalNTGroupMembers;
                                    if (!GetNTGroupMembers(thisGroup, thisDGroupDomain, out LocalNTGroupMembers))
                                    {
                                        rVal = false;
                                    }
                                    foreach (var memberAcc in LocalNTGroupMembers)
                                    {
                                        if (!retValue.Contains(memberAcc))
                                            retValue.Add(memberAcc);
                                    }
                                }
                                else
                                {
                                    List<string> LocalADGroupMembers;
                                    // Otherwise the group is expanded through LDAP and matched by
                                    // cn in that domain; members found before a failure are still
                                    // merged.
                                    if (!GetActiveDirectoryGroupMembers(thisGroup, thisDGroupDomain, out LocalADGroupMembers))
                                    {
                                        rVal = false;
                                    }

                                    foreach (var memberAcc in LocalADGroupMembers)
                                    {
                                        if (!retValue.Contains(memberAcc))
                                            retValue.Add(memberAcc);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            rVal = false;
                        }
                    }
            }
            catch (Exception)
            {
                rVal = false;
            }
            ExcludedAccounts = retValue;
            return rVal;
        }

        /// <summary>
        /// Builds the same account list as GetExcludedAccountsList and translates each name to a
        /// SID string through NTAccount.Translate. A name that cannot be translated does not clear
        /// the result flag; only a failure while building the list does.
        /// </summary>
        public static bool GetExcludedAccountsSIDS(bool ExcludeUsers, string ExcludedUsers, bool ExcludeGroups, string ExcludedGroups,
                                              out List<String> ExcludedSIDs)
        {
            List<String> retValue = new List<String>();
            bool rVal = true;
            try
            {
                string tempSID;
                List<string> ExcludedAccounts;
                // The list is used even when building it failed, since it still holds the accounts
                // collected before the error.
                if (!GetExcludedAccountsList(ExcludeUsers, ExcludedUsers, ExcludeGroups, ExcludedGroups, out ExcludedAccounts))
                {
                    rVal = false;
                }
                foreach (var ExAccount in ExcludedAccounts)
                {
                    tempSID = string.Empty;
                    try
                    {
                        tempSID =
                            new NTAccount(ExAccount)
                                .Translate(typeof(SecurityIdentifier)).ToString();
                    }
                    catch (Exception)
                    {

                    }

                    if (!retValue.Contains(tempSID))
                        retValue.Add(tempSID);
                }
            }
            catch (Exception)
            {
                rVal = false;
            }
            ExcludedSIDs = retValue;
            return rVal;
        }

       /// <summary>
        /// get the machine workgroup/domain name
        /// </summary>
        /// <returns>
        ///     string
        ///     else empty stirng if unable to query
        /// </returns>
        /// <remarks></remarks>
        public static string GetMachineWorkGroupDomainName()
        {
            // Reads the Win32_ComputerSystem instance through WMI: a domain member reports its
            // Domain, otherwise its Workgroup is used. A WMI failure leaves the empty string.
            string retValue = string.Empty;
            try
            {
                using (ManagementObjectSearcher Moc = new ManagementObjectSearcher(new SelectQuery("Select * From Win32_ComputerSystem")))
                {
                    foreach (ManagementObject mo_ in Moc.Get())
                    {
                        if ((bool) mo_["PartOfDomain"])
                        {
                            retValue = mo_["Domain"].ToString();
                        }
                        else
                        {
                            retValue = mo_["Workgroup"].ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // Only the text before the first dot is kept, so a DNS domain ad.local becomes ad,
                // while a workgroup name without dots is unchanged.
                if (retValue.Contains("."))
                {
                    retValue = retValue.Split('.')[0];
                }
            }
            catch (Exception)
            {
            }

            return retValue;
        }

        /// <summary>
        /// Reads PartOfDomain from WMI; false when the query fails.
        /// </summary>
        public static bool IsMachineinDomain()
        {
            bool rValue = false;
            try
            {
                using (ManagementObjectSearcher Moc = new ManagementObjectSearcher(new SelectQuery("Select * From Win32_ComputerSystem")))
                {
                    foreach (ManagementObject mo_ in Moc.Get())
                    {
                        rValue = (bool)mo_["PartOfDomain"];
                    }
                }
            }
            catch (Exception)
            {

            }
            return rValue;
        }

        /// <summary>
        /// Splits the signed-in user's distinguished name on commas and keeps the values of the OU
        /// components, innermost first. For example, CN=user1,OU=Sales,OU=East,DC=ad,DC=local gives
        /// Sales and East.
        /// </summary>
        public static List<string> GetCurrentUserOrganisationalUnitsList()
        {
            List<string> rValue = new List<string>();

            try
            {
                string OUName = null;
                // GetCurrentUserDN can return true with a null name; the Split then throws inside
                // this try, and the list comes back empty.
                if(GetCurrentUserDN(ref OUName))
                {
                    foreach (var OUComponent in OUName.Split(','))
                    {
                        if (OUComponent.StartsWith("OU", StringComparison.OrdinalIgnoreCase))
                        {
                            // Substring(3) drops the three-character OU= prefix; the OU match
                            // ignores case.
                            rValue.Add(OUComponent.Substring(3));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return rValue;
        }

        /// <summary>
        /// Opens a domain context for the current security context and returns the name of the
        /// domain controller it connected to, or the empty string when no domain context can be
        /// created.
        /// </summary>
        public static string GetCurrentDomainController()
        {
            try
            {
                using (var oPrincipalContext = new PrincipalContext(ContextType.Domain))
                {
                    return oPrincipalContext.ConnectedServer;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets the computer domain information.  If no domainOrWorkgroupName is returned then the computer is not in either a domain or a workgroup
        /// </summary>
        /// <param name="domainOrWorkgroupName">Name of the domain or workgroup.</param>
        /// <returns>
        ///   The join status of the computer.
        /// </returns>
        public static NetJoinStatus GetComputerDomainInformation(out string domainOrWorkgroupName)
        {
            // Calls NetGetJoinInformation for the local machine and copies the returned name
            // before the buffer is freed. On a non-zero return code the thrown Win32Exception is
            // caught at once, so the method ends with a null name and NetSetupUnknownStatus
            // instead of throwing.
            domainOrWorkgroupName = null;

            IntPtr domainPointer = IntPtr.Zero;

            try
            {
                NetJoinStatus joinStatus;
                if (NetGetJoinInformation(null, out domainPointer, out joinStatus) != 0)
                {
                    throw new Win32Exception();
                }

                if (domainPointer != IntPtr.Zero)
                {
                    // PtrToStringAuto reads the buffer as UTF-16 on Windows, matching the Unicode
                    // import, and copies it into a managed string before finally frees the native
                    // memory.
                    domainOrWorkgroupName = Marshal.PtrToStringAuto(domainPointer);
                }
                return joinStatus;
            }
            catch
            {
            }
            finally
            {

                // Runs after the return value has been computed, on the success path as well as
                // after the caught error, so the native buffer is released once.
                if (domainPointer != IntPtr.Zero)
                {
                    NetApiBufferFree(domainPointer);
                }
            }

            // Reached only from the catch, since the success path returns inside the try.
            domainOrWorkgroupName = null;
            return NetJoinStatus.NetSetupUnknownStatus;
        }
    }
}
