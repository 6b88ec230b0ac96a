using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Provides information about a ProgID (the class key an extension points to) and allows its
    /// description and shell verbs to be changed.
    /// </summary>
    public class ProgramAssociationInfo
    {
        protected string progId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramAssociationInfo"/> class for a ProgID.
        /// </summary>
        public ProgramAssociationInfo(string progId)
        {
            this.progId = progId;
        }

        /// <summary>
        /// Gets the ProgID of this association.
        /// </summary>
        public string ProgID
        {
            get
            {
                return progId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ProgID key exists under AssocShared.AssocsRoot.
        /// </summary>
        public bool Exists
        {
            get
            {
                RegistryKey r = AssocShared.AssocsRoot;

                try
                {
                    if (string.IsNullOrEmpty(progId))
                    {
                        return false;
                    }

                    if (r.OpenSubKey(progId) == null)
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
        /// Gets or sets the description, the default value of the ProgID key.
        /// </summary>
        public string Description
        {
            get
            {
                if (!Exists)
                {
                    throw new Exception("Cannot get description of non-existent progid.");
                }

                using (RegistryKey key = AssocShared.AssocsRoot.OpenSubKey(progId))
                {
                    return (string)key.GetValue(string.Empty, string.Empty);
                }
            }

            set
            {
                if (!Exists)
                {
                    throw new Exception("Cannot set description of non-existent progid.");
                }

                using (RegistryKey key = AssocShared.AssocsRoot.OpenSubKey(progId, true))
                {
                    key.SetValue(string.Empty, value ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the verbs of this ProgID: one per shell subkey that has a command subkey. A verb is
        /// default when the shell key's default value names it.
        /// </summary>
        public ProgramVerb[] Verbs
        {
            get
            {
                if (!Exists)
                {
                    throw new Exception("Cannot get verbs of non-existent progid.");
                }

                List<ProgramVerb> verbList = new List<ProgramVerb>();

                using (RegistryKey shellKey = AssocShared.AssocsRoot.OpenSubKey(progId + "\\shell"))
                {
                    if (shellKey != null)
                    {
                        string defaultVerb = (string)shellKey.GetValue(string.Empty, string.Empty);

                        foreach (string verbName in shellKey.GetSubKeyNames())
                        {
                            using (RegistryKey cmdKey = shellKey.OpenSubKey(verbName + "\\command"))
                            {
                                if (cmdKey != null)
                                {
                                    string cmd = (string)cmdKey.GetValue(string.Empty, string.Empty, RegistryValueOptions.DoNotExpandEnvironmentNames);
                                    verbList.Add(new ProgramVerb(verbName, cmd, string.Equals(verbName, defaultVerb, StringComparison.OrdinalIgnoreCase)));
                                }
                            }
                        }
                    }
                }

                return verbList.ToArray();
            }
        }

        /// <summary>
        /// Creates the ProgID key; an existing one is left as it is.
        /// </summary>
        public void Create()
        {
            if (Exists)
            {
                return;
            }

            AssocShared.AssocsRoot.CreateSubKey(progId).Close();
        }

        /// <summary>
        /// Deletes the ProgID key with its verbs.
        /// </summary>
        public void Delete()
        {
            if (!Exists)
            {
                throw new Exception("Cannot delete non-existent progid.");
            }

            AssocShared.AssocsRoot.DeleteSubKeyTree(progId);
        }

        /// <summary>
        /// Adds or overwrites one verb; a default verb becomes the shell key's default value. The
        /// ProgID must already exist.
        /// </summary>
        public void AddVerb(ProgramVerb verb)
        {
            if (!Exists)
            {
                throw new Exception("Cannot add verb to non-existent progid.");
            }

            using (RegistryKey shellKey = AssocShared.AssocsRoot.CreateSubKey(progId + "\\shell"))
            using (RegistryKey cmdKey = shellKey.CreateSubKey(verb.Name + "\\command"))
            {
                cmdKey.SetValue(string.Empty, verb.Command, RegistryValueKind.ExpandString);

                if (verb.isDefault)
                {
                    shellKey.SetValue(string.Empty, verb.Name);
                }
            }
        }

        /// <summary>
        /// Removes the verb of the same name; a name matching no verb is ignored.
        /// </summary>
        public void RemoveVerb(ProgramVerb verb)
        {
            if (verb == null)
            {
                throw new NullReferenceException();
            }

            using (RegistryKey shellKey = AssocShared.AssocsRoot.OpenSubKey(progId + "\\shell", true))
            {
                if (shellKey == null)
                {
                    throw new RegistryException("Cannot delete verb from progid since it currently has no defined verbs.");
                }

                if ((string)shellKey.GetValue(string.Empty, string.Empty) == verb.Name)
                {
                    shellKey.SetValue(string.Empty, string.Empty);
                }

                if (shellKey.OpenSubKey(verb.Name) != null)
                {
                    shellKey.DeleteSubKeyTree(verb.Name);
                }
            }
        }
    }
}
