using System;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation
{
    /// <summary>
    /// Represents a ProgramAssociationInfo icon.
    /// </summary>
    public class ProgramIcon
    {
        /// <summary>
        /// Holds an icon reference as path plus index, in the "path,index" form used by registry
        /// icon values.
        /// </summary>
        private string path;
        private int index;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramIcon"/> class with the specified path and index.
        /// </summary>
        /// <param name="path">The path to the icon file.</param>
        /// <param name="index">The index of the icon.</param>
        public ProgramIcon(string path, int index)
        {
            this.path  = path;
            this.index = index;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramIcon"/> class with the specified path
        /// and an index of zero.
        /// </summary>
        /// <param name="path">The path to the icon file.</param>
        public ProgramIcon(string path)
        {
            this.path  = path;
            this.index = 0;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramIcon"/> class with no
        /// specified path or index.
        /// </summary>
        public ProgramIcon()
        {
            // Gives an empty path and index 0, so ToString returns ",0".
            path  = String.Empty;
            index = 0;
        }

        /// <summary>
        /// A static value representing no icon.
        /// </summary>
        public static readonly ProgramIcon None = new ProgramIcon();

        /// <summary>
        /// Gets or sets the index of the icon.
        /// </summary>
        /// <value>The icon's index.</value>
        public int Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Gets or sets the path to the icon.
        /// </summary>
        /// <value>The file path to the icon.</value>
        public string Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
            }
        }

        /// <summary>
        /// Creates a string representation of this icon.
        /// </summary>
        /// <returns>A string representation of this icon.</returns>
        public override string ToString()
        {
            // Example: path "C:\app.exe" with index 2 gives "C:\app.exe,2"; a negative index gives
            // "x,-5".
            return path + "," + index.ToString();
        }

        /// <summary>
        /// Parses a registry string and returns an <see cref="ProgramIcon">Icon</see> object.
        /// </summary>
        /// <param name="regString">The string to parse.</param>
        /// <returns>An <see cref="ProgramIcon">Icon</see> object.</returns>
        public static ProgramIcon Parse(string regString)
        {
            // An empty string yields an empty path with index 0. A null argument throws at
            // StartsWith below.
            if(regString == String.Empty)
            {
                return new ProgramIcon(String.Empty);
            }

            // Strips one '@' from each end only when the string is longer than 3 characters;
            // "@a.dll,1@" becomes "a.dll,1".
            if(regString.StartsWith("@") && regString.EndsWith("@") && regString.Length > 3)
            {
                regString = regString.Substring(1, regString.Length - 2);
            }

            int index = 0;
            // Splits at the first comma. The rest must parse as Int32, otherwise FormatException:
            // "a.dll, 2" gives 2, "a.dll,-3" gives -3, while "a.dll," and "a,b,1" throw.
            int commaLoc = regString.IndexOf(",");
            
            if(commaLoc == -1)
            {
                // Without a comma the whole string is the path and the index stays 0.
                commaLoc = regString.Length;
            }
            else
            {
                index = Int32.Parse(regString.Substring(commaLoc + 1));
            }

            return new ProgramIcon(regString.Substring(0, commaLoc), index);
        }

        /// <summary>
        /// Determines whether two <see cref="ProgramIcon">ProgramIcon</see> objects are equal.
        /// </summary>
        /// <param name="lv">The first object to compare.</param>
        /// <param name="rv">The second object to compare.</param>
        /// <returns><see langword="true"/> if the two objects are equal; otherwise, <see langword="false"/>.</returns>
        public static bool operator == (ProgramIcon lv, ProgramIcon rv)
        {
            // Two null references compare equal; a null and a non-null never do.
            if (ReferenceEquals(lv, null) && ReferenceEquals(rv, null))
            {
                return true;
            }

            if (ReferenceEquals(lv, null) || ReferenceEquals(rv, null))
            {
                return false;
            }

            // Paths are compared ordinally and case-sensitively, so "C:\A.dll" and "c:\a.dll"
            // differ.
            if (lv.path == rv.path && lv.index == rv.index)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether two <see cref="ProgramIcon">ProgramIcon</see> objects are not equal.
        /// </summary>
        /// <param name="lv">The first object to compare.</param>
        /// <param name="rv">The second object to compare.</param>
        /// <returns><see langword="true"/> if the two objects are not equal; otherwise <see langword="false"/>.</returns>
        public static bool operator != (ProgramIcon lv, ProgramIcon rv)
        {
            return !(lv == rv);
        }

        /// <summary>
        /// Determines whether the specified System.Object instances are considered equal.
        /// </summary>
        /// <param name="obj">The other <see cref="System.Object"/>
        /// to compare with the current System.Object.</param>
        /// <returns><see langword="true"/> if the specified System.Object instances are equal; otherwise, <see langword="false"/>.</returns>
        public override bool Equals(object obj)
        {
            // A null or non-ProgramIcon argument becomes null and compares unequal to this
            // instance.
            return this == (obj as ProgramIcon);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
