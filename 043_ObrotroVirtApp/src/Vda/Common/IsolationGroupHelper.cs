/*
 * Reads, reconciles and changes App-V client connection groups on the VDA through PowerShell,
 * matching them with isolation-group entries kept in the registry.
 * GetExistingConnectionGroupsOnMachine lists groups whose names start with IsolationGroup.Prefix,
 * attaches their packages with one cmdlet call per group, then copies policy strings from
 * GetIsolationGroupsFromRegistry, so packages must be attached before policies are matched.
 * SyncIsolationGroup compares a group being published with the groups already present, removes
 * superseded ones, and when needed writes a connection-group XML file to a temp path and adds it.
 * The redundant-group methods disable or remove machine groups whose names are absent from the
 * registry list. Every cmdlet call goes through the RunScript instance given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace Obrotro.VirtApp.Vda.Common
{
    using Obrotro.VirtApp.Studio.PowerShellManager;

    #region Class: IsolationGroupHelper

    /// <summary>
    /// Class provides Isolation Group helper methods
    /// </summary>
    public class IsolationGroupHelper : PowerShellRunner
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsolationGroupHelper" /> class.
        /// </summary>
        /// <param name="runScript">The run script.</param>
        public IsolationGroupHelper(RunScript runScript) : base(runScript)
        {
            // Every cmdlet in this class runs through this RunScript instance; its Invoke returns
            // the output objects and hands back error strings through an out list.
            this.RunScript = runScript;
        }
        #region Enums, etc.

        // To ensure compatibility with other Isolation Group related tools, make sure this constant always represents the maximum 
        // Isolation Group metadata items we support on the VDA
        public const int SupportedMaxMetadataCount = 3;

        #endregion
        #region PubMeths

        /// <summary>
        /// Get Connection Groups on machine.
        /// </summary>
        public List<IsolationGroup> GetExistingConnectionGroupsOnMachine()
        {
            Logger.LogEntry("GetExistingConnectionGroupsOnMachine");
            try
            {
                List<IsolationGroup> existingIsolationGroups = new List<IsolationGroup>();

                Collection<PSObject> connectionGroups = null;
                try
                {
                    List<string> errorsEncountered;
                    // The trailing * makes -Like match any name that begins with the prefix, and
                    // -all asks for all connection groups on the client rather than a single named
                    // one.
                    string scriptQuery = string.Format(CultureInfo.InvariantCulture, "Get-AppvClientConnectionGroup -all | where Name -Like \"{0}*\"", IsolationGroup.Prefix);
                    connectionGroups = this.RunScript.Invoke(scriptQuery, out errorsEncountered);
                }
                catch (Exception ex)
                {
                    // If we get an error at this point it's nothing to do with isolation groups so just rethrow as error is already logged
                    Logger.LogError("Could not get existing connection groups - PowerShell failure", ex, "GetExistingConnectionGroupsOnMachine");
                    // The bare throw keeps the original stack, so a PowerShell failure reaches the
                    // caller unchanged and no partial list is returned.
                    throw;
                }

                if (connectionGroups.Count > 0)
                {
                    // Each returned object becomes an IsolationGroup created from its Name value,
                    // with the cmdlet's other properties copied in as OptionalMetadata pairs.
                    existingIsolationGroups = connectionGroups.Select(
                                connectionGroup => new IsolationGroup(null, ((connectionGroup.Properties["Name"].Value).ToString()))
                                {
                                    OptionalMetadata = GetConnectionGroupOptionalMetaData(connectionGroup)
                                }).ToList();
                }
                else
                {
                    Logger.LogMessage("No Connection groups found on the VDA", "GetExistingConnectionGroupsOnMachine");
                }

                // Packages must be attached before AttachPoliciesFromRegistry runs, because that
                // step copies start-detail policies only onto packages already present in each
                // group; an empty list passes through both calls unchanged.
                AttachExistingIsolationGroupPackages(existingIsolationGroups);

                AttachPoliciesFromRegistry(existingIsolationGroups);

                existingIsolationGroups.ForEach(o => Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Found Name={0}, GroupId={1}, VersionId={2}, packageCount={3}", o.Name, o.GroupId, o.VersionId, o.Packages.Count), "GetExistingConnectionGroupsOnMachine"));

                return existingIsolationGroups;
            }
            finally
            {
                Logger.LogExit("GetExistingConnectionGroupsOnMachine");
            }
        }
        /// <summary>
        /// Attach start details to any iso group package that does not have it.
        /// </summary>
        /// <param name="existingIsolationGroups"></param>
        public static void AttachPoliciesFromRegistry(IEnumerable<IsolationGroup> existingIsolationGroups)
        {
            Logger.LogEntry("AttachPoliciesFromRegistry");
            try
            {
                // Registry entries are read once and reused for every group in the loop; entries
                // with malformed metadata have already been dropped by
                // GetIsolationGroupsFromRegistry.
                IEnumerable<IsolationGroup> isolationGroupsFromRegistry = GetIsolationGroupsFromRegistry();
                foreach (var existingIsolationGroup in existingIsolationGroups)
                {
                    // A group that already carries a policy string is only checked: its metadata
                    // section must have exactly SupportedMaxMetadataCount parts, and a mismatch is
                    // logged but the group is kept. Either way its package policies are not
                    // refreshed from the registry.
                    if (!string.IsNullOrEmpty(existingIsolationGroup.RawPolicyString))
                    {
                        var isolationGroupMetaData = SingleAdminHelper.GetIsolationGroupMetadata(existingIsolationGroup.RawPolicyString.Split('|'));
                        bool isMetaDataMalformed = !IsIsolationGroupMetadataFormatCorrect(isolationGroupMetaData);

                        if (isMetaDataMalformed)
                        {
                            Logger.LogError(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "Incorrect meta data found for isolation group, '{0}' in registry!", existingIsolationGroup.Name)), null, "AttachPoliciesFromRegistry");
                        }

                        continue;
                    }


                    // Names match after trimming the registry side and ignoring case, e.g.
                    // registry ' GrpA ' matches machine 'grpa'. SingleOrDefault throws
                    // InvalidOperationException if two registry groups share a name after
                    // trimming.
                    var isolationGroupFromRegistry = isolationGroupsFromRegistry.SingleOrDefault(reg => reg.Name.Trim().Equals(existingIsolationGroup.Name, StringComparison.OrdinalIgnoreCase));

                    // A machine group with no registry counterpart keeps its empty policy, and its
                    // packages get no start details.
                    if (isolationGroupFromRegistry == null)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not find existing VDA isolation group details, '{0}' in registry!", existingIsolationGroup.Name), "AttachPoliciesFromRegistry");
                        continue;
                    }
                    // The registry policy string replaces the empty one; if the registry copy is
                    // itself empty this is logged, but the package policies below are still
                    // copied.
                    existingIsolationGroup.RawPolicyString = isolationGroupFromRegistry.RawPolicyString;
                    if (string.IsNullOrEmpty(existingIsolationGroup.RawPolicyString))
                    {
                        Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Could not find policy details about VDA isolation group '{0}' in he registry!", existingIsolationGroup.Name), null, "AttachPoliciesFromRegistry");
                    }

                    // Copies each registry package's StartDetailsPolicy onto the machine package
                    // that compares Equal to it; SingleOrDefault throws if the machine group holds
                    // two equal packages. Registry packages not yet on the machine are logged and
                    // skipped.
                    foreach (var package in isolationGroupFromRegistry.Packages)
                    {
                        var existingAppVApplication = existingIsolationGroup.Packages.SingleOrDefault(p => p.Equals(package));
                        if (existingAppVApplication == null)
                        {
                            Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Could not find package details from registry for package, '{0}' on VDA isolation group '{1}' in he registry. Possibly is new and still needs to be added to connection group", package.ApplicationIdentifier, existingIsolationGroup.Name), null, "AttachPoliciesFromRegistry");
                            continue;
                        }

                        existingAppVApplication.StartDetailsPolicy = package.StartDetailsPolicy;
                        if (string.IsNullOrEmpty(existingAppVApplication.StartDetailsPolicy))
                        {
                            Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Could not find package policy details from registry  for package, '{0}' on VDA isolation group '{1}' in he registry!", package.ApplicationIdentifier, existingIsolationGroup.Name), null, "AttachPoliciesFromRegistry");
                        }
                    }
                }
            }
            finally
            {
                Logger.LogExit("AttachPoliciesFromRegistry");
            }
        }
        #endregion
        #region PrivateMethods
        /// <summary>
        /// Escapes a value for use inside a double-quoted PowerShell string.
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapePowerShellString(string value)
        {
            // Backticks are doubled first so the backticks added for quotes and dollar signs are
            // not doubled again. Example: a"b$c`d becomes a`"b`$c``d, which PowerShell reads back
            // as the original text inside double quotes. Null stays null.
            return value == null ? null : value.Replace("`", "``").Replace("\"", "`\"").Replace("$", "`$");
        }

        /// <summary>
        /// Attach packages to existing isolation groups.
        /// </summary>
        /// <returns></returns>
        private void AttachExistingIsolationGroupPackages(IEnumerable<IsolationGroup> existingIsolationGroups)
        {
            Logger.LogEntry("AttachExistingIsolationGroupPackages");
            try
            {

                foreach (IsolationGroup isolationGroup in existingIsolationGroups)
                {
                    // The group is looked up by its VdaName, escaped for the double-quoted
                    // argument, and GetPackages() is called on the returned object to list its
                    // member packages.
                    string format = string.Format(CultureInfo.InvariantCulture, "(Get-AppvClientConnectionGroup -all -Name \"{0}\").GetPackages()", EscapePowerShellString(isolationGroup.VdaName));

                    Collection<PSObject> response;
                    try
                    {
                        List<string> errorsEncountered;
                        response = this.RunScript.Invoke(format, out errorsEncountered);
                    }
                    catch (Exception)
                    {
                        Logger.LogError(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "Could not get the connection group packages.({0})", isolationGroup.VdaName)), null, "AttachExistingIsolationGroupPackages");
                        // Any cmdlet failure aborts the whole scan for every group, after logging
                        // which group failed.
                        throw;
                    }

                    // An empty response is only logged; the group stays in the result with no
                    // packages.
                    if (response.Count <= 0)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "No connection group packages found.({0})", isolationGroup.VdaName), "AttachExistingIsolationGroupPackages");
                    }
                    else
                    {
                        foreach (PSObject package in response)
                        {
                            // Values are converted with ToString, so PackageId, VersionId, Path
                            // and Name must each be present with a non-null value.
                            string id = ((package.Properties["PackageId"]).Value).ToString();
                            string versionId = ((package.Properties["VersionId"]).Value).ToString();
                            string path = ((package.Properties["Path"]).Value).ToString();

                            string displayName = ((package.Properties["Name"]).Value).ToString();

                            // Packages are added in the order the cmdlet returns them;
                            // SyncIsolationGroup later compares package lists in order with
                            // SequenceEqual.
                            isolationGroup.AddPackage(new AppVApplication(id, versionId, displayName, path)
                            {
                                OptionalMetadata = SingleAdminHelper.GetAppVPackageOptionalMetadata(package)
                            });
                        }
                    }
                }
            }
            finally
            {
                Logger.LogExit("AttachExistingIsolationGroupPackages");
            }

        }

        /// <summary>
        /// Gets the optional meta data associated with the connection group
        /// </summary>
        /// <param name="connectionGroup">connection group to report on</param>
        /// <returns></returns>
        private static List<KeyValuePair<string, string>> GetConnectionGroupOptionalMetaData(PSObject connectionGroup)
        {
            List<KeyValuePair<string, string>> optionalMetaData = new List<KeyValuePair<string, string>>();

            // These are the connection-group properties copied when readable; each becomes one
            // key/value pair in this order, and GetMaxConnectionGroupPriority later reads the
            // Priority entry.
            string[] attributes = new[] {"InUse", 
                                             "Priority",
                                             "GroupId",
                                             "VersionId",
                                             "Name",
                                             "IsEnabledToUser",
                                             "UserPending",
                                             "IsEnabledGlobally",
                                             "GlobalPending",
                                             "InUseByCurrentUser",
                                             "PercentLoaded"};

            foreach (var attrib in attributes)
            {
                // Still don't know how to this unless we use exceptions to figure out which attribs exist on this machine.
                try
                {
                    // A getter that fails with GetValueInvocationException is logged and its
                    // attribute left out, so the result may hold fewer than eleven pairs; other
                    // exceptions are not caught here and reach the caller.
                    optionalMetaData.Add(new KeyValuePair<string, string>(attrib, ((connectionGroup.Properties[attrib]).Value).ToString()));
                }
                catch (GetValueInvocationException ex)
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Error while trying to retrieve optional isolation group meta data: {0}", ex.Message), true, "GetConnectionGroupOptionalMetaData");
                }
            }

            return optionalMetaData;
        }

        /// <summary>
        /// Trys to remove connection group from the vda.
        /// </summary>
        /// <param name="isolationGroup">Isolation Group to remove</param>
        /// <returns>Returns true if success, false otherwise</returns>
        private bool TryRemoveConnectionGroup(IsolationGroup isolationGroup)
        {
            Logger.LogEntry("TryRemoveConnectionGroup");
            try
            {
                // Removal is keyed on the GroupId and VersionId pair, both escaped for double
                // quotes, not on the group name.
                string connectionGroupQuery = string.Format(CultureInfo.InvariantCulture, "Remove-AppvClientConnectionGroup -GroupId \"{0}\" -VersionId \"{1}\"", EscapePowerShellString(isolationGroup.GroupId), EscapePowerShellString(isolationGroup.VersionId));

                List<string> errorsProducedByPipe;
                this.RunScript.Invoke(connectionGroupQuery, out errorsProducedByPipe);

                // Any pipeline error string counts as failure even if the cmdlet also ran; each
                // error is logged before false is returned.
                if (errorsProducedByPipe.Any())
                {
                    foreach (string error in errorsProducedByPipe)
                    {
                        Logger.LogMessage(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "Pipeline error encountered: '{0}'", error)), "TryRemoveConnectionGroup");
                    }

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not remove connection group ({0})", isolationGroup.VdaName), true, "TryRemoveConnectionGroup");
                    return false;
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully removed connection group '{0}'", isolationGroup.Name), "TryRemoveConnectionGroup");
                return true;
            }
            catch (Exception)
            {
                // Exceptions are caught and turned into false with the group's names and GroupId
                // as log context, so callers such as RemoveIsolationGroups carry on with the next
                // group.
                var context = new Dictionary<string, object> { { "IsolationGroupName", isolationGroup.Name }, { "IsolationGroupVdaName", isolationGroup.VdaName }, { "GroupId", isolationGroup.GroupId } };
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not remove connection group '{0}'", isolationGroup.VdaName), true, context, "TryRemoveConnectionGroup");
                return false;
            }
            finally
            {
                Logger.LogExit("TryRemoveConnectionGroup");
            }
        }

        /// <summary>
        /// Tries to disable the connection group on the VDA.
        /// </summary>
        /// <param name="isolationGroup">Isolation Group to disable</param>
        /// <returns>Returns true if success, false otherwise</returns>
        public bool TryDisableConnectionGroup(IsolationGroup isolationGroup)
        {
            try
            {
                // Uses the same GroupId and VersionId keying and escaping as removal.
                string disableGroupQuery = string.Format(CultureInfo.InvariantCulture, "Disable-AppvClientConnectionGroup -GroupId \"{0}\" -VersionId \"{1}\"", EscapePowerShellString(isolationGroup.GroupId), EscapePowerShellString(isolationGroup.VersionId));

                List<string> errorsProducedByPipe = new List<string>();
                this.RunScript.Invoke(disableGroupQuery, out errorsProducedByPipe);
                // As in TryRemoveConnectionGroup, any pipeline error means false and a caught
                // exception also yields false; unlike it, this method writes no entry or exit log.
                if (errorsProducedByPipe.Any())
                {
                    foreach (string error in errorsProducedByPipe)
                    {
                        Logger.LogMessage(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "Pipeline error encountered: '{0}'", error)), "TryDisableConnectionGroup");
                    }

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not disable connection group ({0})", isolationGroup.VdaName), true, "TryDisableConnectionGroup");
                    return false;
                }
            }
            catch (Exception)
            {
                Logger.LogMessage(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "Could not disable connection group '{0}'", isolationGroup.VdaName)), "TryDisableConnectionGroup");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Gets Isolation groups from registry
        /// </summary>
        /// <returns>List of IsolationGroups</returns>
        public static List<IsolationGroup> GetIsolationGroupsFromRegistry()
        {
            // Returns only entries whose metadata has exactly SupportedMaxMetadataCount parts;
            // empty and malformed entries are logged and skipped, so the result may be empty but
            // is never null.
            var isolationGroups = new List<IsolationGroup>();

            List<string> isoGroupEntries = PowerShellHelper.GetRegistryBinaryObjectStrings(BlobType.IsolationGroup);
            // For each application gathered from registry...
            foreach (string isolationGroupStartDetails in isoGroupEntries)
            {
                if (string.IsNullOrEmpty(isolationGroupStartDetails))
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The IsolationGroupStartDetails are empty"), "GetIsolationGroupsFromRegistry");
                    continue;
                }

                // Each entry is '|'-separated: element 0 is the metadata read by
                // GetIsolationGroupMetadata and every later element describes one member package.
                // Example: an entry M|G|A;B gives metadata M, a bare GUID G that gets expanded,
                // and A;B which is parsed as written.
                string[] isoGroupStartDetailsElements = isolationGroupStartDetails.Split('|');
                string[] isolationGroupMetadata = SingleAdminHelper.GetIsolationGroupMetadata(isoGroupStartDetailsElements);
                // The group is built from the whole entry string before validation; a malformed
                // one is simply discarded by the continue below.
                IsolationGroup isolationGroup = new IsolationGroup(isolationGroupStartDetails);

                if (!IsIsolationGroupMetadataFormatCorrect(isolationGroupMetadata))
                {
                    Logger.LogError(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "IsolationGroup details are malformed ({0}). Ignoring.", isolationGroupStartDetails)), null, "GetIsolationGroupsFromRegistry");
                    continue;
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Isolation group in registry: Name={0}, Id={1}, packageCount={2}", isolationGroup.Name, isolationGroup.GroupId, isolationGroup.Packages.Count), "GetIsolationGroupsFromRegistry");

                // from index 1 as 0 is metadata
                for (int i = 1; i < isoGroupStartDetailsElements.Length; ++i)
                {
                    string packageDetailsNode = isoGroupStartDetailsElements[i];

                    string[] packageDetailNodeComponents = packageDetailsNode.Split(';');

                    string guid = packageDetailNodeComponents[0];
                    // An element counts as a bare GUID only when it contains no ';' and passes
                    // IsGuid; anything with a ';' is treated as start details already.
                    bool isGuid = (packageDetailNodeComponents.Length == 1 && SingleAdminHelper.IsGuid(guid));

                    // If we have a guid, we need to expand it to the start details
                    if (isGuid)
                    {
                        // Expansion may yield null or a one-character string when no start details
                        // exist for that GUID; the check below skips such a member rather than
                        // failing the whole group.
                        packageDetailsNode = SingleAdminHelper.ExpandAppGuidToApplicationStartDetails(guid);
                    }

                    // Make sure we have something to parse
                    if (packageDetailsNode == null || packageDetailsNode.Length <= 1)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "**Could not find ASD for guid: {0}", guid), "GetIsolationGroupsFromRegistry");
                        continue;
                    }

                    // The node is split again because it may now hold expanded text.
                    // StartDetailsPolicy keeps the whole node string, which
                    // AttachPoliciesFromRegistry later copies onto the matching machine package.
                    packageDetailNodeComponents = packageDetailsNode.Split(';');
                    AppVApplication isomemberDetails = SingleAdminHelper.MakeAppVApplication(packageDetailNodeComponents);
                    isomemberDetails.StartDetailsPolicy = packageDetailsNode;
                    isolationGroup.AddPackage(isomemberDetails);

                    var context = new Dictionary<string, object>
                            {
                                { "ApplicationIdentifier", isomemberDetails.ApplicationIdentifier },
                                { "PackageGuid", isomemberDetails.PackageGuid },
                                { "VersionGuid", isomemberDetails.VersionGuid },
                                { "SourcePath", isomemberDetails.SourcePath }
                            };

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "{0}: The ApplicationStartDetails in group are: Name={1}, PackageId={2}, Versionid={3}, SourcePath={4}", isolationGroup.Name, isomemberDetails.ApplicationIdentifier, isomemberDetails.PackageGuid, isomemberDetails.VersionGuid, isomemberDetails.SourcePath), true, context, "GetIsolationGroupsFromRegistry");
                }
                // The group is added even when none of its members could be parsed.
                isolationGroups.Add(isolationGroup);
            }

            return isolationGroups;
        }


        private static bool IsIsolationGroupMetadataFormatCorrect(string[] isoFullMetadata)
        {
            // Exact match only: with SupportedMaxMetadataCount = 3, metadata of 2 parts and
            // metadata of 4 parts are rejected alike.
            return isoFullMetadata.Length == SupportedMaxMetadataCount;
        }
        #endregion
        #region Public Methods
        #region Register and de-register 
        /// <summary>
        /// Syncs the publishing server's view of isolation group on VDA to reality
        /// </summary>
        /// <param name="newIsolationGroup">Isolation group we are in the process of publishing</param>
        /// <param name="primaryAppVApplication">primary application</param>
        /// <param name="existingConnectionGroups">Connection groups that already exist on the machine</param>
        public void SyncIsolationGroup(IsolationGroup newIsolationGroup, AppVApplication primaryAppVApplication, ref List<IsolationGroup> existingConnectionGroups)
        {
            Logger.LogEntry("SyncIsolationGroup");
            try
            {
                // Matches on VdaName ignoring case, e.g. 'GrpA' and 'grpa' are treated as one
                // group; the list may hold several versions of it.
                List<IsolationGroup> isolationGroupsForGivenVda = existingConnectionGroups.Where(ig => newIsolationGroup.VdaName.Equals(ig.VdaName, StringComparison.OrdinalIgnoreCase)).ToList();
                // We could have some existing connection groups with the same vdaname but with different packages - if this is the case we can remove the packages and add them to a new connection group
                if (isolationGroupsForGivenVda.Any())
                {
                    // get the conn group with the highest version
                    bool allPackagesAreOfTheSame = false;
                    // Picks the entry whose VersionId is largest by Guid.CompareTo; every
                    // VersionId must parse as a GUID or the Guid constructor throws. On a tie the
                    // earlier entry is kept.
                    IsolationGroup highestVersion = isolationGroupsForGivenVda.Aggregate((curMax, x) => new Guid(x.VersionId).CompareTo(new Guid(curMax.VersionId)) > 0 ? x : curMax);
                    // SequenceEqual compares in order using the packages' equality, so the same
                    // packages in a different order count as different and lead to a new group.
                    allPackagesAreOfTheSame = newIsolationGroup.Packages.SequenceEqual(highestVersion.Packages);
                    if (allPackagesAreOfTheSame)
                    {
                        // When nothing changed, only the other versions are removed and the
                        // highest version stays; removal failures are logged by
                        // TryRemoveConnectionGroup and ignored here.
                        var otherIsolationGroups = isolationGroupsForGivenVda.Where(o => o != highestVersion).ToList();

                        RemoveIsolationGroups(otherIsolationGroups);
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "No need to update connection group - ({0})."
                            , PrintIsolationGroupDebugInfo(newIsolationGroup)), "SyncIsolationGroup");
                        return;
                    }
                    else
                    {
                        // Remove the redundant isolation groups
                        RemoveIsolationGroups(isolationGroupsForGivenVda);
                        // All groups with this VdaName, the highest version included, have been
                        // removed before a new one is built.
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Highest existing connection group on VDA which will be superceded = '{0}'", PrintIsolationGroupDebugInfo(highestVersion)), "SyncIsolationGroup");
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "New connection group to be created on VDA as its packages differ = '{0}'", PrintIsolationGroupDebugInfo(newIsolationGroup)), "SyncIsolationGroup");
                    }

                }
                // A new connection group is created only for two or more packages; a
                // single-package group leaves nothing on the machine, and any older versions were
                // already removed above.
                if (newIsolationGroup.Packages.Count < 2)
                {
                    Logger.LogMessage("New Connection group is not being created on the VDA because it contains only 1 package.", "SyncIsolationGroup");
                    return;
                }

                // Any existing group that shares at least one package with the new group, tested
                // with Contains, takes part in the priority calculation.
                List<IsolationGroup> otherConnGrpsContainingOnePackageFromCurrentIso = existingConnectionGroups
                    .Where(ecg => ecg.Packages.Any(p => newIsolationGroup.Packages.Contains(p))).ToList();

                int priority = 0;
                if (otherConnGrpsContainingOnePackageFromCurrentIso.Any())
                {
                    // The new group gets one more than the highest parsed priority among those
                    // groups. Example: shared groups with priorities 0 and 2 give 3; with no
                    // shared group the value stays 0.
                    priority = GetMaxConnectionGroupPriority(otherConnGrpsContainingOnePackageFromCurrentIso) + 1;
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Found existing connection groups with package {0} ({1}) in it. Lowering new connection group ({2}) priority", primaryAppVApplication.PackageGuid, primaryAppVApplication.ApplicationIdentifier, newIsolationGroup.VdaName), "SyncIsolationGroup");
                }

                // The XML is written to a fresh temp path, which the Add cmdlet reads through
                // -Path.
                string outputFile = CreateConnectionGroupXml(newIsolationGroup, priority);

                string connectionGroupQuery = string.Format(CultureInfo.InvariantCulture, "Add-AppvClientConnectionGroup -Path \"{0}\"", EscapePowerShellString(outputFile));
                // On success CreateConnectionGroup has filled GroupId, VersionId and metadata on
                // newIsolationGroup, so the caller's list receives a group with real IDs; the temp
                // file is deleted only after that success.
                if (CreateConnectionGroup(connectionGroupQuery, ref newIsolationGroup))
                {
                    existingConnectionGroups.Add(newIsolationGroup);
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Updated connection group count to {0}", existingConnectionGroups.Count), "SyncIsolationGroup");
                    File.Delete(outputFile);
                }
            }
            finally
            {
                Logger.LogExit("SyncIsolationGroup");
            }
        }

        /// <summary>
        /// Builds a one-line log description of the group and its packages; doubled braces in the
        /// format strings produce literal braces.
        /// </summary>
        private static string PrintIsolationGroupDebugInfo(IsolationGroup isolationGroup)
        {
            List<string> packageInfo = new List<string>();

            isolationGroup.Packages.ForEach(application =>
            {
                packageInfo.Add(string.Format(CultureInfo.InvariantCulture, "{{ApplicationIdentifier='{0}', PackageGuid= '{1}', VersionGuid='{2}', SourcePath='{3}'}},", application.ApplicationIdentifier, application.PackageGuid, application.VersionGuid, application.SourcePath));
            });

            string output = string.Format(CultureInfo.InvariantCulture, "Isolation Group {{Name='{0}', VdaName='{1}', GroupId='{2}', VersionId='{3}', Packages='{4}'}}", isolationGroup.Name, isolationGroup.VdaName, isolationGroup.GroupId, isolationGroup.VersionId, string.Join(",", packageInfo.ToArray()));
            return output;
        }

        /// <summary>
        /// Removes each group in turn and ignores the individual results; the list passed in is not
        /// changed.
        /// </summary>
        private void RemoveIsolationGroups(List<IsolationGroup> isolationGroups)
        {
            Logger.LogEntry("RemoveIsolationGroups");
            try
            {
                foreach (IsolationGroup model in isolationGroups)
                {
                    TryRemoveConnectionGroup(model);
                }
            }
            finally
            {
                Logger.LogExit("RemoveIsolationGroups");
            }
        }

        /// <summary>
        /// Gets max connection group priority.
        /// </summary>
        /// <param name="existsInOtherConnectionGroups">one or more connection groups</param>
        /// <returns>Max connection group priority number - defaults to 0</returns>
        private static int GetMaxConnectionGroupPriority(IEnumerable<IsolationGroup> existsInOtherConnectionGroups)
        {
            Logger.LogEntry("GetMaxConnectionGroupPriority");
            try
            {
                // Starting at 0 means negative or missing priorities never pull the result below
                // 0.
                int maxPriority = 0;

                foreach (IsolationGroup otherCg in existsInOtherConnectionGroups)
                {
                    // if the connecion group has no meta data associated with it then assume highest priority
                    if (otherCg.OptionalMetadata == null)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not determine priority for the connection group '{0}' because it has no meta data associated with it. Assuming it has the highest priority({1})", otherCg.VdaName, 0), "GetMaxConnectionGroupPriority");
                        continue;
                    }

                    // A missing Priority key yields the default pair with a null Value, which
                    // TryParse rejects; two Priority keys in one list would make SingleOrDefault
                    // throw.
                    KeyValuePair<string, string> priority = otherCg.OptionalMetadata.SingleOrDefault(meta => meta.Key.Equals("Priority"));

                    int priorityInt;
                    if (!int.TryParse(priority.Value, out priorityInt))
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not determine priority for the connection group '{0}' because could not represent its priority as an integer. Assuming it has the highest priority({1})", otherCg.VdaName, 0), "GetMaxConnectionGroupPriority");
                        continue;
                    }

                    int currentCgPriority = priorityInt;
                    if (currentCgPriority > maxPriority)
                    {
                        maxPriority = currentCgPriority;
                    }
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Determined new connection group priority is {0}", maxPriority), "GetMaxConnectionGroupPriority");
                return maxPriority;
            }
            finally
            {
                Logger.LogExit("GetMaxConnectionGroupPriority");
            }
        }
        #endregion
        #region TryEnableConnectionGroup

        /// <summary>
        /// Enabled the given Connection Group
        /// </summary>
        /// <param name="groupId">ID of the connection group to enable</param>
        /// <param name="versionId">Version ID of the connection group to enable</param>
        /// <returns>true if enbale success</returns>
        public bool TryEnableConnectionGroup(string groupId, string versionId)
        {
            Collection<PSObject> response;
            string enableQuery = string.Format(CultureInfo.CurrentCulture, "Enable-AppvClientConnectionGroup -GroupId \"{0}\" -VersionId \"{1}\"", EscapePowerShellString(groupId), EscapePowerShellString(versionId));
            List<string> errorsEncountered;
            response = this.RunScript.Invoke(enableQuery, out errorsEncountered);

            // Success is judged only by whether the cmdlet returned an object; pipe errors in errorsEncountered
            // are not checked. An exception from Invoke reaches the caller even though the method
            // is named Try.
            if (response.Count > 0)
            {
                // The group name is taken from the first returned object and is used only for the
                // log.
                string name = ((response[0].Properties["Name"]).Value).ToString();
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The Connection Group, '{0}' was successfully enabled (GroupId='{1}' VersionId='{2}')", name, groupId, versionId), "TryEnableConnectionGroup");
                return true;
            }
            else
            {
                var context = new Dictionary<string, object> { { "GroupId", groupId }, { "VersionId", versionId } };
                Logger.LogMessage(SingleAdminHelper.AsError("The Connection Group could not be enabled"), true, context, "TryEnableConnectionGroup");
                return false;
            }
        }

        #endregion
        #endregion
        #region Connection groups
        #region GeneratingXml
        /// <summary>
        /// Runs the Add cmdlet query and copies the resulting IDs onto the group passed by
        /// reference. Pipeline errors are logged but do not decide the outcome; success depends
        /// only on whether an object came back.
        /// </summary>
        private bool CreateConnectionGroup(string query, ref IsolationGroup newIsolationGroup)
        {
            Logger.LogEntry("CreateConnectionGroup");
            try
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Creating Connection group '{0}'", newIsolationGroup.Name), "CreateConnectionGroup");

                // We are not logging the query itself as it may contain sensitive data.
                Collection<PSObject> response;
                try
                {
                    List<string> errorsProducedByPipe = new List<string>();
                    response = this.RunScript.Invoke(query, out errorsProducedByPipe);
                    errorsProducedByPipe.ForEach(e => Logger.LogMessage(SingleAdminHelper.AsError(e), "CreateConnectionGroup"));
                }
                catch (Exception ex)
                {
                    var ctx = new Dictionary<string, object> { { "IsolationGroupName", newIsolationGroup.Name }, { "IsolationGroupId", newIsolationGroup.GroupId }, { "VdaName", newIsolationGroup.VdaName } };
                    Logger.LogMessage(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "Exception Caught while calling RunScript-AddAppvClientConnectionGroup /n ex.Message-{0} ex.TARGETSITE-{1}", ex.Message, ex.TargetSite)), true, ctx, "CreateConnectionGroup");
                    // Both IDs are cleared before rethrowing, so after a failed add the group
                    // holds null GroupId and VersionId.
                    newIsolationGroup.VersionId = newIsolationGroup.GroupId = null;
                    throw;
                }

                if (response.Count > 0)
                {
                    // GroupId and VersionId are read from the first returned object, replacing
                    // whatever the group held, and metadata is refreshed from the same object.
                    newIsolationGroup.GroupId = ((response[0].Properties["GroupId"]).Value).ToString();
                    newIsolationGroup.VersionId = ((response[0].Properties["VersionId"]).Value).ToString();
                    newIsolationGroup.OptionalMetadata = GetConnectionGroupOptionalMetaData(response[0]);

                    var ctx = new Dictionary<string, object> { { "IsolationGroupName", newIsolationGroup.Name }, { "IsolationGroupId", newIsolationGroup.GroupId }, { "VdaName", newIsolationGroup.VdaName } };
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully created connection group '{0}' (IDs {1}:{2})", newIsolationGroup.Name, newIsolationGroup.GroupId, newIsolationGroup.VersionId), true, ctx, "CreateConnectionGroup");
                    return true;
                }

                // No output means failure: both IDs are set to null and false is returned.
                newIsolationGroup.VersionId = newIsolationGroup.GroupId = null;
                return false;
            }
            finally
            {
                Logger.LogExit("CreateConnectionGroup");
            }
        }

        /// <summary>
        /// Creates a connection group from the givendetails
        /// </summary>
        /// <param name="isolationGroup">isolation group</param>
        /// <param name="priority">isolation group priority</param>
        /// <returns>path to where the connection group xml is written to</returns>
        private static string CreateConnectionGroupXml(IsolationGroup isolationGroup, int priority)
        {
            Logger.LogEntry("CreateConnectionGroupXml");
            try
            {
                // The two lists are parallel: index i in each refers to the same package.
                List<string> packageGuids = isolationGroup.Packages.Select(package => package.PackageGuid).ToList();
                List<string> versionGuids = isolationGroup.Packages.Select(package => package.VersionGuid).ToList();

                string packages = string.Empty;
                string optional = "false";
                bool overrideVersion = false;

                for (int i = 0; i < packageGuids.Count; ++i)
                {
                    // Each member adds two XML comments and one Package element with IsOptional
                    // false and its own VersionId, since overrideVersion is false. Single looks
                    // the package up again by PackageGuid, so two members sharing a PackageGuid
                    // make it throw InvalidOperationException.
                    packages += string.Format(CultureInfo.CurrentCulture, "<!-- Application name: {0} -->", isolationGroup.Packages.Single(package => package.PackageGuid == packageGuids[i]).ApplicationIdentifier);
                    packages += string.Format(CultureInfo.CurrentCulture, "<!-- Original source path : {0} -->", isolationGroup.Packages.Single(package => package.PackageGuid == packageGuids[i]).SourcePath);
                    packages += string.Format(CultureInfo.CurrentCulture, "<appv:Package PackageId=\"{0}\" VersionId=\"{1}\" IsOptional=\"{2}\" />", packageGuids[i], overrideVersion ? "*" : versionGuids[i], optional);
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Package Id is {0}, Version Id is {1}", packageGuids[i], versionGuids[i]), "CreateConnectionGroupXml");
                }

                string groupId = isolationGroup.GroupId;
                // GroupId is reused from the group while a new VersionId is made here, so each
                // generated file carries a fresh VersionId under the group's existing GroupId.
                Guid versionId = NativeMethods.NewSequentialId();
                // DisplayName is "Unnamed" when Name is null or empty, and VdaName otherwise.
                string displayName = string.IsNullOrEmpty(isolationGroup.Name) ? "Unnamed" : isolationGroup.VdaName;

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Connection Group Id is {0}, Connection Group Version Id is {1}", groupId, versionId), "CreateConnectionGroupXml");

                // Placeholders: 0 is the group ID, 1 the new version ID, 2 the package elements, 3
                // the display name and 4 the priority.
                string groupXmlWithGuid = string.Format(CultureInfo.InvariantCulture, "<?xml version=\"1.0\" encoding=\"UTF-8\"?> <appv:AppConnectionGroup xmlns=\"http://schemas.microsoft.com/appv/2014/virtualapplicationconnectiongroup\" xmlns:appv=\"http://schemas.microsoft.com/appv/2014/virtualapplicationconnectiongroup\" AppConnectionGroupId=\"{0}\" VersionId=\"{1}\" Priority=\"{4}\" DisplayName=\"{3}\"> <appv:Packages>{2}</appv:Packages></appv:AppConnectionGroup>", groupId, versionId, packages, displayName, priority.ToString(CultureInfo.CurrentCulture));
                // GetTempFileName creates an empty file at a unique path; it is deleted and then
                // recreated by File.Create before writing.
                string outputFile = Path.GetTempFileName();
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Using connection group output path: '{0}'", outputFile), "CreateConnectionGroupXml");
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }

                using (FileStream fs = File.Create(outputFile))
                {
                    // The XML text is written as UTF-8 bytes; the file is left for the caller,
                    // which deletes it after a successful add.
                    byte[] groupXmlBytes = new UTF8Encoding(true).GetBytes(groupXmlWithGuid);
                    fs.Write(groupXmlBytes, 0, groupXmlBytes.Length);
                }

                return outputFile;
            }
            finally
            {
                Logger.LogExit("CreateConnectionGroupXml");
            }
        }
        /// <summary>
        /// Determines whether a given application with the identifier is in the isolation group.
        /// </summary>
        /// <param name="identifier">Application identifier to search for</param>
        /// <returns>True if it exists, false otherwise</returns>
        public static bool IsApplicationInIsolationGroups(string identifier, List<IsolationGroup> existingIsolationGroups = null)
        {
            // With no list or an empty list, groups are read from the registry instead.
            existingIsolationGroups = existingIsolationGroups ?? new List<IsolationGroup>();

            // Get packages from the registry
            List<IsolationGroup> regValsAsIsolationGroups = existingIsolationGroups.Count > 0 ? existingIsolationGroups : GetIsolationGroupsFromRegistry();

            // A plain substring test on each RawPolicyString, ignoring groups whose policy is
            // null. Example: identifier 'App' is found in a policy containing 'MyApp2'.
            return regValsAsIsolationGroups.Select(ig => ig.RawPolicyString).Any(p => p != null && p.Contains(identifier));
        }

        /// <summary>
        /// Determines whether a given application with the package and version guid is in the isolation group.
        /// </summary>
        /// <param name="packageGuid">Application package guid</param>
        /// <param name="versionGuid">Application version guid</param>
        /// <returns>True if it exists, false otherwise</returns>
        public static bool IsApplicationInIsolationGroups(string packageGuid, string versionGuid, List<IsolationGroup> existingIsolationGroups = null)
        {
            existingIsolationGroups = existingIsolationGroups ?? new List<IsolationGroup>();

            // Get packages from the registry
            List<IsolationGroup> regValsAsIsolationGroups = GetIsolationGroupsFromRegistry();

            var pkgDetails = regValsAsIsolationGroups.SelectMany(ig => ig.Packages).FirstOrDefault(p => p.PackageGuid.Equals(packageGuid, StringComparison.CurrentCultureIgnoreCase) && p.VersionGuid.Equals(versionGuid, StringComparison.CurrentCultureIgnoreCase));

            return (pkgDetails != null);
        }

        /// <summary>
        /// Disables any connection groups that are not available in registry.
        /// </summary>
        /// <param name="existingIsolationGroupsOnVda"></param>
        /// <param name="isolationGroupsInRegistry"></param>
        public void DisableRedundantIsolationGroupsOnVda(List<IsolationGroup> existingIsolationGroupsOnVda, List<IsolationGroup> isolationGroupsInRegistry)
        {
            foreach (var existing in existingIsolationGroupsOnVda)
            {
                // If the we have some registry value that matches the connection group name, skip - so we keep iso groups that we have in registry
                if (isolationGroupsInRegistry.Exists(eigir => eigir.Name.Trim().Equals(existing.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to disable connection group '{0}'...", existing.Name), "DisableRedundantIsolationGroupsOnVda");
                // The result is ignored; a failed disable is only logged.
                TryDisableConnectionGroup(existing);
            }

        }

        /// <summary>
        /// Removes isolation groups that do not exist in registry from VDA.
        /// </summary>
        /// <param name="existingConnectionGroupsOnVda">List of isolation groups already existing on VDA</param>
        /// <param name="isolationGroupsInRegistry">List of isolation groups read from the registry</param>
        public void RemoveRedundantIsolationGroupsOnVda(List<IsolationGroup> existingConnectionGroupsOnVda, List<IsolationGroup> isolationGroupsInRegistry)
        {
            // Iterates a copy because successful removals shrink the caller's list during the
            // loop; removing from a List while enumerating it with foreach would throw
            // InvalidOperationException.
            IsolationGroup[] arr = existingConnectionGroupsOnVda.ToArray();

            for (int index = 0; index < arr.Length; index++)
            {
                IsolationGroup existingConnectionGroup = arr[index];
                if (isolationGroupsInRegistry.Exists(ig => ig.Name.Trim().Equals(existingConnectionGroup.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to remove connection group '{0}'...", existingConnectionGroup.Name), "RemoveRedundantIsolationGroupsOnVda");
                // Only groups whose removal succeeded leave the list, so afterwards it holds the
                // groups kept by name plus any whose removal failed.
                if (TryRemoveConnectionGroup(existingConnectionGroup))
                {
                    existingConnectionGroupsOnVda.Remove(existingConnectionGroup);
                }
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
