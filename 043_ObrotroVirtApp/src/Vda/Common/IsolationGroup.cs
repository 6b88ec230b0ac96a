using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Obrotro.VirtApp.Vda.Common
{
    /// <summary>
    /// Name is stored without the "XD-" prefix; VdaName adds it back, so "XD-Office" is stored as
    /// "Office" and registered as "XD-Office".
    /// </summary>
    [CLSCompliant(true)]
    /// <summary>
    /// VDA utility/helper class for Isolation Group
    /// This class does not directly contain an entity definition and should never have inheritance
    /// Instead all entity properties are treated as metadata from a policy definition
    /// </summary>
    public class IsolationGroup : AppVEntity
    {
        public const string InUseConstant = "InUse";
        public const string PriorityConstant = "Priority";
        public const string GroupIdConstant = "GroupId";
        public const string PackageIdConstant = "PackageId";
        public const string VersionIdConstant = "VersionId";
        public const string NameConstant = "Name";
        public const string IsEnabledToUserConstant = "IsEnabledToUser";
        public const string UserPendingConstant = "UserPending";
        public const string IsEnabledGloballyConstant = "IsEnabledGlobally";
        public const string GlobalPendingConstant = "GlobalPending";
        public const string InUseByCurrentUserConstant = "InUseByCurrentUser";
        public const string PercentLoadedConstant = "PercentLoaded";
        public const string PathConstant = "Path";

        /// <summary>
        /// Gets or sets the raw policy string.
        /// </summary>
        /// <value>
        /// The raw policy string.
        /// </value>
        public string RawPolicyString { get; set; }

        private string _groupId;
        /// <summary>
        /// Gets the unique identifier of the Isolation Group. 
        /// </summary>
        /// <value>
        /// The isolation group unique identifier.
        /// </value>
        public string GroupId
        {
            // Only a null backing field falls through to metadata, so an empty string set here is
            // kept and hides the metadata value.
            get{ return (_groupId ?? GetMetaValue(IsolationGroup.GroupIdConstant)); }
            set { _groupId = value; }
        }

        private string _versionId;
        /// <summary>
        /// Gets the version identifier.
        /// </summary>
        /// <value>
        /// The version identifier.
        /// </value>
        public string VersionId
        {
            get{ return (_versionId ?? GetMetaValue(IsolationGroup.VersionIdConstant)); }
            set { _versionId = value; }
        }

        /// <summary>
        /// Gets the isolation group name. Name does not include the isolation group prefix.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the Isolation Group name that would be registered in the VDA. Includes the isolation group prefix.
        /// </summary>
        /// <value>
        /// The name that would be registered in the VDA.
        /// </value>
        public string VdaName { get { return Prefix + Name; } }

        private string _description;
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            // The metadata key is the lowercase "description", unlike the other keys, which use
            // the named constants.
            get { return _description ?? GetMetaValue("description"); }
            set { _description = value; }
        }

        private int? _priority;
        /// <summary>
        /// Gets an integer from the value of the "Priority" metadata value.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        public int Priority
        {
            // An explicit value wins; otherwise the "Priority" metadata is parsed each time it is
            // read, and int.Parse throws if that value is null or not an integer.
            get { return (_priority ?? int.Parse(GetMetaValue(PriorityConstant), NumberStyles.Integer)); }
            set { this._priority = value; }
        }

        /// <summary>
        /// Gets the isolation group prefix.
        /// </summary>
        /// <value>
        /// The prefix.
        /// </value>
        public static string Prefix { get { return "XD-";} }

        /// <summary>
        /// Gets the AppV Packages associated with the isolation group.
        /// </summary>
        /// <value>
        /// The packages.
        /// </value>
        public List<AppVApplication> Packages { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IsolationGroup"/> class.
        /// </summary>
        /// <param name="rawPolicy">The raw isolation group policy string.</param>
        public IsolationGroup(string rawPolicy) : this(rawPolicy, null) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="IsolationGroup"/> class.
        /// </summary>
        /// <param name="rawPolicy">The raw isolation group policy string.</param>
        /// <param name="name">The isolation group name.</param>
        public IsolationGroup(string rawPolicy, string name)
        {
            // Runs first so Packages is always created, even for a null or empty policy; a
            // non-empty name passed in then overrides the name parsed from the policy.
            InitializeIsolationGroup(rawPolicy);
            if (!string.IsNullOrEmpty(name))
                Name = name.Replace(Prefix, string.Empty).Trim();
        }

        /// <summary>
        /// Adds the package.
        /// </summary>
        /// <param name="appVApplication">The application v application.</param>
        public void AddPackage(AppVApplication appVApplication)
        {
            // Duplicates are skipped using the type's equality, so a package added twice appears
            // once; the check is linear in the number of packages.
            if (Packages.Contains(appVApplication) == false)
                Packages.Add(appVApplication);
        }

        /// <summary>
        /// Initializes the new instance.
        /// </summary>
        /// <param name="isolatuionGroupPolicyFromRegistry">The isolatuion group policy from registry.</param>
        private void InitializeIsolationGroup(string isolatuionGroupPolicyFromRegistry)
        {
            // Created before the empty-policy return so AddPackage never sees a null list.
            Packages = new List<AppVApplication>();
            if (string.IsNullOrEmpty(isolatuionGroupPolicyFromRegistry))
                return;

            // The policy string is split on '|' and only the first segment is read here; it holds
            // ';'-separated id, name and description in that order, e.g. "g1;XD-Office;Suite|..."
            // gives GroupId "g1", Name "Office", Description "Suite".
            var appVData = isolatuionGroupPolicyFromRegistry.Split(new [] { '|' });
            var globalInfo = appVData[0].Split(new [] { ';' });

            // Set only for a non-empty policy; otherwise RawPolicyString stays null.
            RawPolicyString = isolatuionGroupPolicyFromRegistry;
            GroupId = globalInfo[0];
            // The segment must have at least three fields, or indexing globalInfo[1] or [2] throws
            // IndexOutOfRangeException; a policy without '|' is read as one whole segment.
            Name = globalInfo[1].Replace(Prefix, string.Empty).Trim();
            Description = globalInfo[2];
        }
    }
}
