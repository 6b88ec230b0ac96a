using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Provides static members used to access user and machine associations.
    /// </summary>
    public static class AssocShared
    {
        /// <summary>
        /// Process-wide static that starts as Unknown, which AssocsRoot maps to HKEY_CLASSES_ROOT.
        /// Changing it redirects all later reads and writes.
        /// </summary>
        private static AssocsTypes assocsType = AssocsTypes.Unknown;

        /// <summary>
        /// Enumeration for <see cref="AssocShared.AssocsType"/>.
        /// </summary>
        public enum AssocsTypes
        {
            /// <summary>
            /// The user's associations.
            /// </summary>
            User = 0,

            /// <summary>
            /// The machine's associations.
            /// </summary>
            Machine = 1,

            /// <summary>
            /// The machine's associations only as they related to the currently logged in user.
            /// </summary>
            Unknown = 2,
        }

        /// <summary>
        /// Gets or sets the context of the currently executing assembly.
        /// </summary>
        /// <value>The context of the currently executing assembly.</value>
        public static AssocsTypes AssocsType
        {
            get
            {
                return assocsType;
            }

            set
            {
                assocsType = value;
            }
        }

        /// <summary>
        /// Gets the root registry key from which FileAssociaion resources are read.
        /// </summary>
        /// <value>The current machine or current user key from which file associations are read and written.</value>
        public static RegistryKey AssocsRoot
        {
            get
            {
                // For a value outside the enum, this stays null and callers fail on first use.
                RegistryKey rkAssocsRoot = null;
                
                switch (AssocsType)
                {
                    case AssocsTypes.User:
                        // Opens a fresh writable handle on every get; it is null if the key is
                        // missing.
                        rkAssocsRoot = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);
                        break;
                    case AssocsTypes.Machine:
                        // Machine classes only, without the per-user overrides merged into
                        // HKEY_CLASSES_ROOT.
                        rkAssocsRoot = Registry.LocalMachine.OpenSubKey(@"Software\Classes", true);
                        break;
                    case AssocsTypes.Unknown:
                        rkAssocsRoot = Registry.ClassesRoot;
                        break;
                }

                return rkAssocsRoot;
            }
        }
    }
}
