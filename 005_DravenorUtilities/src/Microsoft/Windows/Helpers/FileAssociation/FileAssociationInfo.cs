using System;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Provides information about a file extension key and the ProgID it points to.
    /// </summary>
    public class FileAssociationInfo
    {
        protected string extension;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileAssociationInfo"/> class for an extension such as ".txt".
        /// </summary>
        public FileAssociationInfo(string extension)
        {
            this.extension = extension;
        }

        /// <summary>
        /// Gets the extension of this association.
        /// </summary>
        public string Extension
        {
            get
            {
                return extension;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the extension key exists under AssocShared.AssocsRoot.
        /// </summary>
        public bool Exists
        {
            get
            {
                RegistryKey r = AssocShared.AssocsRoot;

                try
                {
                    if (string.IsNullOrEmpty(extension))
                    {
                        return false;
                    }

                    if (r.OpenSubKey(extension) == null)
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
        /// Gets or sets the ProgID, the default value of the extension key.
        /// </summary>
        public string ProgID
        {
            get
            {
                if (!Exists)
                {
                    throw new Exception("Cannot get progid of non-existent file extension association.");
                }

                using (RegistryKey key = AssocShared.AssocsRoot.OpenSubKey(extension))
                {
                    return (string)key.GetValue(string.Empty, string.Empty);
                }
            }

            set
            {
                if (!Exists)
                {
                    throw new Exception("Cannot set progid of non-existent file extension association.");
                }

                using (RegistryKey key = AssocShared.AssocsRoot.OpenSubKey(extension, true))
                {
                    key.SetValue(string.Empty, value ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Creates the extension key; an existing one is left as it is.
        /// </summary>
        public void Create()
        {
            if (Exists)
            {
                return;
            }

            AssocShared.AssocsRoot.CreateSubKey(extension).Close();
        }

        /// <summary>
        /// Creates the extension key and points it at the given ProgID.
        /// </summary>
        public void Create(string progId)
        {
            Create();
            ProgID = progId;
        }

        /// <summary>
        /// Deletes the extension key.
        /// </summary>
        public void Delete()
        {
            if (!Exists)
            {
                throw new Exception("Cannot delete non-existent file extension association.");
            }

            AssocShared.AssocsRoot.DeleteSubKeyTree(extension);
        }
    }
}
