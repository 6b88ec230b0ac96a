/*
 * Value type whose field order and types follow the Win32 PROFILEINFO layout, so it can be
 * marshalled to native code. Sequential layout keeps the fields in declared order, and
 * CharSet.Unicode makes each LPTStr string a wide-character pointer. Public properties read and
 * write the private fields one to one. Equality and hashing cover all eight fields, so two values
 * are equal only when sizes, flags, every string and the handle match.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// User profile information.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ProfileInformation
    {
        /// <summary>
        /// Size.
        /// </summary>
        private int dwSize;

        /// <summary>
        /// Flags.
        /// </summary>
        private int dwFlags;

        /// <summary>
        /// User name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        private string lpUserName;

        /// <summary>
        /// Profile Path.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        private string lpProfilePath;

        /// <summary>
        /// DefaultPath.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        private string lpDefaultPath;

        /// <summary>
        /// Server Name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        private string lpServerName;

        /// <summary>
        /// Policy Path.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        private string lpPolicyPath;

        /// <summary>
        /// Handle.
        /// </summary>
        private IntPtr hProfile;

        /// <summary>
        /// Both operators defer to the typed Equals, so comparing two values involves no boxing.
        /// </summary>
        public static bool operator ==(ProfileInformation left, ProfileInformation right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ProfileInformation left, ProfileInformation right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive and counts two nulls as equal; the
        /// handle is compared by pointer value, not by what it refers to.
        /// </summary>
        public bool Equals(ProfileInformation other)
        {
            return this.dwSize == other.dwSize && this.dwFlags == other.dwFlags && string.Equals(this.lpUserName, other.lpUserName) && string.Equals(this.lpProfilePath, other.lpProfilePath) && string.Equals(this.lpDefaultPath, other.lpDefaultPath) && string.Equals(this.lpServerName, other.lpServerName) && string.Equals(this.lpPolicyPath, other.lpPolicyPath) && this.hProfile.Equals(other.hProfile);
        }

        public override bool Equals(object obj)
        {
            // A null reference can never be a boxed struct, so it is never equal.
            if (obj == null)
                return false;

            // The is test guards the unboxing cast, so an object of another type returns false
            // instead of throwing.
            return obj is ProfileInformation && this.Equals((ProfileInformation)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow even if the project builds with
            // overflow checking on.
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field: with Size 8 and flags 1,
                // 8*397 = 3176, XOR 1 gives 3177, and the next step starts from 3177*397 =
                // 1261269.
                int hashCode = this.dwSize;
                hashCode = (hashCode * 397) ^ this.dwFlags;
                // A null string adds 0, which keeps the hash consistent with Equals, since Equals
                // treats two nulls as equal.
                hashCode = (hashCode * 397) ^ (this.lpUserName != null ? this.lpUserName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.lpProfilePath != null ? this.lpProfilePath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.lpDefaultPath != null ? this.lpDefaultPath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.lpServerName != null ? this.lpServerName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.lpPolicyPath != null ? this.lpPolicyPath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.hProfile.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Gets or sets the Size.
        /// </summary>
        public int Size
        {
            // Nothing in this struct fills Size; a default value carries 0 until a caller sets it.
            get
            {
                return this.dwSize;
            }

            set
            {
                this.dwSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the Flags.
        /// </summary>
        public int Values
        {
            // Values is the accessor for dwFlags.
            get
            {
                return this.dwFlags;
            }

            set
            {
                this.dwFlags = value;
            }
        }

        /// <summary>
        /// Gets or sets the User Name.
        /// </summary>
        public string UserName
        {
            get
            {
                return this.lpUserName;
            }

            set
            {
                this.lpUserName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Profile Path.
        /// </summary>
        public string ProfilePath
        {
            get
            {
                return this.lpProfilePath;
            }

            set
            {
                this.lpProfilePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the DefaultPath.
        /// </summary>
        public string DefaultPath
        {
            get
            {
                return this.lpDefaultPath;
            }

            set
            {
                this.lpDefaultPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the Server Name.
        /// </summary>
        public string ServerName
        {
            get
            {
                return this.lpServerName;
            }

            set
            {
                this.lpServerName = value;
            }
        }

        /// <summary>
        /// Gets or sets the PolicyPath.
        /// </summary>
        public string PolicyPath
        {
            get
            {
                return this.lpPolicyPath;
            }

            set
            {
                this.lpPolicyPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the Profile.
        /// </summary>
        public IntPtr Profile
        {
            // Copying the struct copies the handle value only, so both copies then refer to the
            // same native handle.
            get
            {
                return this.hProfile;
            }

            set
            {
                this.hProfile = value;
            }
        }
    }
}
