using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Provides information about application associations and allows applications to be associated with
    /// verbs and file extensions.
    /// </summary>
    public class ApplicationAssociationInfo
    {
        protected string appName;

        private ShellNotifier shellNotifier = new ShellNotifier();

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationAssociationInfo"/> class for an application name.
        /// </summary>
        /// <param name="appName">The name of the application to provide information about.</param>
        /// <remarks>The application name can be a file name for legacy applications.</remarks>
        public ApplicationAssociationInfo(string appName)
        {
            this.appName = appName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationAssociationInfo"/> class for an application name
        /// in the given <see cref="AssocShared.AssocsTypes">AssocsType</see>.
        /// </summary>
        /// <param name="appName">The name of the application to provide information about.</param>
        /// <param name="myAssocType">The <see cref="AssocShared.AssocsTypes">AssocsType</see> in which this
        /// <see cref="ApplicationAssociationInfo">ApplicationAssociationInfo</see>
        /// exists.</param>
        public ApplicationAssociationInfo(string appName, AssocShared.AssocsTypes myAssocType)
        {
            this.appName = appName;
            // AssocShared.AssocsType is static, so this changes the registry root for every
            // instance and every later AssocsRoot call, not only this object.
            AssocShared.AssocsType = myAssocType;
        }

        /// <summary>
        /// Gets or sets an array of <see cref="ApplicationVerb">verbs</see> for this application.
        /// </summary>
        /// <value>The <see cref="ApplicationVerb">verbs</see> for this application.</value>
        public ApplicationVerb[] Verbs
        {
            get
            {
                return GetVerbs();
            }

            set
            {
                SetVerbs(value);
            }
        }

        /// <summary>
        /// Gets the name of the current application.
        /// </summary>
        /// <value>The name of the current application.</value>
        public string AppName
        {
            get
            {
                return appName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this application information exists.
        /// </summary>
        /// <value><see langword="true"/> if this instance exists; otherwise, <see langword="false"/>.</value>
        public bool Exists
        {
            get
            {
                // The root is chosen by AssocShared.AssocsType when this getter runs, not when the
                // instance was built.
                RegistryKey r = AssocShared.AssocsRoot;

                try
                {
                    // An empty name is reported as absent without touching the registry.
                    if (appName == string.Empty)
                    {
                        return false;
                    }

                    if (r.OpenSubKey(string.Format("Applications\\{0}", appName)) == null)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Creates this application information in the registry.
        /// </summary>
        public void Create()
        {
            // Existing entries are left as they are, their verbs included.
            if (Exists)
            {
                return;
            }

            // The parent must exist first because the writable OpenSubKey below returns null for a
            // missing key.
            if (AssocShared.AssocsRoot.OpenSubKey("Applications") == null)
            {
                AssocShared.AssocsRoot.CreateSubKey("Applications");
            }

            AssocShared.AssocsRoot.OpenSubKey("Applications", true).CreateSubKey(appName);
        }

        /// <summary>
        /// Creates this application information in the registry with the given verb.
        /// </summary>
        /// <param name="verb">The <see cref="ApplicationVerb">verb</see> to add to this class.</param>
        /// <returns>A <see cref="ProgramAssociationInfo">ProgramAssociationInfo</see> object for this application.</returns>
        public ProgramAssociationInfo Create(ApplicationVerb verb)
        {
            return Create(string.Empty, new[]{ verb });
        }

        /// <summary>
        /// Creates this application information in the registry with the given verb.
        /// </summary>
        /// <param name="verbs">An array of <see cref="ApplicationVerb">verbs</see> to add to this class.</param>
        /// <returns>A <see cref="ProgramAssociationInfo">ProgramAssociationInfo</see> object for this application.</returns>
        public ProgramAssociationInfo Create(ApplicationVerb[] verbs)
        {
            return Create(string.Empty, verbs);
        }

        /// <summary>
        /// Creates this application information in the registry and specifies an app target.
        /// </summary>
        /// <param name="apptarget">The app target for this application information.</param>
        /// <param name="verb">The <see cref="ApplicationVerb">verb</see> to add to this class.</param>
        /// <returns>A <see cref="ProgramAssociationInfo">ProgramAssociationInfo</see> object for this application.</returns>
        public ProgramAssociationInfo Create(string apptarget, ApplicationVerb verb)
        {
            return Create(apptarget, new[]{ verb });
        }

        /// <summary>
        /// Creates this application information in the registry and specifies an app target.
        /// </summary>
        /// <param name="apptarget">The app target for this application information.</param>
        /// <param name="verbs">An array of <see cref="ApplicationVerb">verbs</see> to add to this class.</param>
        /// <returns>A <see cref="ProgramAssociationInfo">ProgramAssociationInfo</see> object for this application.</returns>
        public ProgramAssociationInfo Create(string apptarget, ApplicationVerb[] verbs)
        {
            Create();
            Verbs = verbs;
            return new ProgramAssociationInfo(apptarget);
        }

        /// <summary>
        /// Returns one verb per shell subkey that has a command subkey; verbs without one are
        /// skipped. A missing shell key gives an empty array. Throws when the application entry
        /// does not exist.
        /// </summary>
        protected ApplicationVerb[] GetVerbs()
        {
            if (!Exists)
            {
                throw new Exception("Cannot modify SupportedTypes on non-existant file extension assocation.");
            }

            RegistryKey ak = AssocShared.AssocsRoot.OpenSubKey("Applications");
            RegistryKey appKey = ak.OpenSubKey(appName);
            List<ApplicationVerb> verbList = new List<ApplicationVerb>();
            appKey = appKey.OpenSubKey("shell", false);
            if (appKey != null)
            {
                string progCmd = (string)appKey.GetValue(string.Empty, string.Empty);
                foreach (string verbName in appKey.GetSubKeyNames())
                {
                    RegistryKey verbKey = appKey.OpenSubKey(verbName);

                    if (verbKey != null)
                    {
                        verbKey = verbKey.OpenSubKey("command");

                        if (verbKey != null)
                        {
                            string verb = verbName.ToLower();
                            progCmd.ToLower();
                            // DoNotExpandEnvironmentNames returns tokens such as %1 exactly as
                            // stored, so the text can be written back as ExpandString unchanged.
                            string cmd = (string)verbKey.GetValue(string.Empty, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
                            // The enumerated name keeps its registry casing, whereas SetVerbs
                            // lowercases names on write.
                            verbList.Add(new ApplicationVerb(verbName, cmd));
                        }
                    }
                }
                appKey.Close();
            }
            ak.Close();
            return verbList.ToArray();
        }

        /// <summary>
        /// Replaces the whole shell tree: verbs missing from the array and any default-verb value
        /// are removed. An empty array leaves an empty shell key.
        /// </summary>
        protected void SetVerbs(ApplicationVerb[] verbs)
        {
            if (!Exists)
            {
                throw new Exception("Cannot modify SupportedTypes on non-existant file extension assocation.");
            }

            RegistryKey appKey = AssocShared.AssocsRoot.OpenSubKey("Applications", true).OpenSubKey(appName, true);
            RegistryKey shellKey = appKey.OpenSubKey("shell", true);

            if (shellKey != null)
            {
                appKey.DeleteSubKeyTree("shell");
            }

            shellKey = appKey.CreateSubKey("shell");

            foreach (ApplicationVerb verb in verbs)
            {
                // Names are lowercased, and registry key names ignore case, so two verbs differing
                // only in case share one key and the later command wins.
                RegistryKey doKey = shellKey.CreateSubKey(verb.Name.ToLower());
                RegistryKey cmdKey = doKey.CreateSubKey("command");
                // ExpandString stores the command as REG_EXPAND_SZ, so environment variables in it
                // are expanded when it is read with expansion.
                cmdKey.SetValue(string.Empty, verb.Command, RegistryValueKind.ExpandString);
                cmdKey.Close();
                doKey.Close();
            }
        }

        /// <summary>
        /// Adds or overwrites one verb and leaves the others. The name is used as given, not
        /// lowercased. The application entry must already exist; otherwise OpenSubKey returns null
        /// and the chained call throws.
        /// </summary>
        protected void AddVerbInternal(ApplicationVerb verb)
        {
            RegistryKey applicationsKey = AssocShared.AssocsRoot.OpenSubKey("Applications");
            RegistryKey parentKey = applicationsKey.OpenSubKey(appName).OpenSubKey("shell", true);

            if (parentKey == null)
            {
                // Creating shell needs a writable handle on the application key, hence the second
                // open.
                parentKey = applicationsKey.OpenSubKey(appName, true).CreateSubKey("shell");
            }

            RegistryKey childKey = parentKey.OpenSubKey(verb.Name, true);

            if (childKey == null)
            {
                childKey = parentKey.CreateSubKey(verb.Name);
            }

            parentKey = childKey;
            childKey = parentKey.OpenSubKey("command", true);

            if (childKey == null)
            {
                childKey = parentKey.CreateSubKey("command");
            }

            childKey.SetValue(string.Empty, verb.Command, RegistryValueKind.ExpandString);
            childKey.Close();
            parentKey.Close();
            applicationsKey.Close();
        }

        /// <summary>
        /// Throws RegistryException when there is no shell key; a name matching no verb is ignored.
        /// </summary>
        protected void RemoveVerbInternal(string name)
        {
            RegistryKey applicationsKey = AssocShared.AssocsRoot.OpenSubKey("Applications");
            RegistryKey shellKey = applicationsKey.OpenSubKey(appName);
            shellKey = shellKey.OpenSubKey("shell", true);

            if (shellKey == null)
            {
                throw new RegistryException("Cannot delete verb from application since it currently has no defined verbs.");
            }

            // Clears the default value when it names the verb being removed, so it does not point
            // to a deleted verb.
            if ((string)shellKey.GetValue(string.Empty, string.Empty) == name)
            {
                shellKey.SetValue(string.Empty, string.Empty);
            }

            foreach (string subKeyName in shellKey.GetSubKeyNames())
            {
                // Ordinal, case-sensitive comparison against the enumerated names, so a name
                // differing only in case is not deleted.
                if (subKeyName == name)
                {
                    shellKey.DeleteSubKeyTree(name);
                    break;
                }
            }

            shellKey.Close();
            applicationsKey.Close();
        }

        /// <summary>
        /// Deletes this application information from the registry.
        /// </summary>
        public void Delete()
        {
            if (!Exists)
            {
                throw new Exception("Cannot remove supported type from non-existent progid.");
            }

            // Removes the whole Applications entry for this name, its verbs included.
            AssocShared.AssocsRoot.OpenSubKey("Applications", true).DeleteSubKeyTree(appName);
        }

        /// <summary>
        /// Adds a verb to this list of application verbs.
        /// </summary>
        /// <param name="verb">The <see cref="ApplicationVerb">verb</see> to add.</param>
        public void AddVerb(ApplicationVerb verb)
        {
            AddVerbInternal(verb);
        }

        /// <summary>
        /// Removes the specified verb from the verb list.
        /// </summary>
        /// <param name="verb">The verb to remove from the verb list.</param>
        /// <exception cref="NullReferenceException">Thrown if an attempt to remove a <see langword="null"/> value is made.</exception>
        public void RemoveVerb(ApplicationVerb verb)
        {
            if (verb == null)
            {
                throw new NullReferenceException();
            }

            RemoveVerb(verb.Name);
        }

        /// <summary>
        /// Removes the verb specified by its name from the verb list.
        /// </summary>
        /// <param name="name">The name of the verb to remove the from the verb list.</param>
        public void RemoveVerb(string name)
        {
            RemoveVerbInternal(name);
        }
    }
}
