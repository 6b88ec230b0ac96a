/*
 * Matches files by location after expanding environment variables in Path, in three modes. The
 * bare token ANY_FILE matches every file, and a path whose last part contains ANY_FILE acts as a
 * wildcard over one folder. Any other path must exist on this machine and either equal the file's
 * full path or be a folder that contains it at any depth.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    ///   General path condition
    /// </summary>
    [Serializable]
    [DataContract]
    public class GeneralPathCondition : GeneralConditionBase
    {
        public GeneralPathCondition(string path)
            : base()
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path cannot be null or empty.", "path");
            }

            this.Path = path;
        }
        #region Constructor
        /// <summary>
        /// Parameterless form leaves Path null, so IsValid is false until Path is set.
        /// </summary>
        public GeneralPathCondition()
            : base()
        {

        }
        #endregion
        #region Properties
        [DataMember]
        public string Path { get; set; }
        #endregion
        #region Overridden Methods
        public override bool IsValid
        {
            get
            {
                return !String.IsNullOrEmpty(Path);
            }
        }

        public override string ConditionName
        {
            get
            {
                return Path;
            }
        }

        public override string ConditionTypeName
        {
            get
            {
                return Constants.PathConditionTypeName;
            }
        }

        public override GeneralConditionType ConditionType
        {
            get
            {
                return GeneralConditionType.File;
            }
        }

        public override int CompareTo(GeneralConditionBase other)
        {
            GeneralPathCondition lcPath = other as GeneralPathCondition;
            // Reference equality is checked before the type test. A null or non-path condition
            // then compares as 1; otherwise paths compare ordinally and case-sensitively.
            if (this == lcPath)
                return 0;

            if (lcPath == null)
                return 1;

            return String.Compare(Path, lcPath.Path, StringComparison.Ordinal);
        }
        #endregion
        //Matches the given file to this condition
        //Returns 0 if this condition matches given file
        //Returns 1 otherwise
        private string WildCardReplace(string fn)
        {
            // Example: *.exe escapes to \*\.exe, then the escaped star becomes .*, giving
            // ^.*\.exe$.
            return "^" + Regex.Escape(fn).Replace("\\*", ".*") + "$";
        }

        public override int MatchFile(GeneralFileMatchInfo fi)
        {
            //ew resolves %windir% to C:\windows
            string env = (Environment.ExpandEnvironmentVariables(Path)).TrimEnd(new char[] { '\\' });

            // Only the exact, case-sensitive token matches every file; trailing backslashes were
            // trimmed first.
            if (string.Equals(env, "ANY_FILE"))
            {
                return 0;
            }

            if (env.Contains("ANY_FILE"))
            {
                try
                {
                    // Example: C:\Apps\ANY_FILE.exe splits into folder C:\Apps and pattern *.exe.
                    // C:\Apps\run.exe matches, while C:\Apps\sub\run.exe fails the folder check,
                    // since subfolders are not searched.
                    string dir = System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(env)).TrimEnd(new char[] { '\\' });
                    string filePattern = System.IO.Path.GetFileName(env).Replace("ANY_FILE", "*");

                    string fileName = System.IO.Path.GetFullPath(fi.Path);
                    string fileNameDir = System.IO.Path.GetDirectoryName(fileName);
                    string fileFile = System.IO.Path.GetFileName(fileName);

                    //still the directory must match
                    if (!String.Equals(dir, fileNameDir, StringComparison.OrdinalIgnoreCase))
                    {
                        return 1;
                    }

                    if (Regex.IsMatch(fileFile, WildCardReplace(filePattern), RegexOptions.IgnoreCase))
                    {
                        return 0;
                    }

                    return 1;
                }
                catch
                {
                    // Any exception from path parsing or matching counts as no match.
                    return 1;
                }
            }
            else
            {
                string actualPath = System.IO.Path.GetFullPath(env).TrimEnd(new char[] { '\\' });
                // A condition path that does not exist here never matches.
                if (!Directory.Exists(actualPath) && !File.Exists(actualPath))
                {
                    return 1;
                }

                FileAttributes faFileType= File.GetAttributes(actualPath);
                if ((faFileType & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    //check whether dir matches GeneralpathCondition
                    DirectoryInfo di;
                    // Walks from the file's folder up to the drive root. Example: condition
                    // C:\Tools matches C:\Tools\bin\a.exe when the walk reaches C:\Tools.
                    for (di = new DirectoryInfo(System.IO.Path.GetDirectoryName(fi.Path)); di != null; di = di.Parent)
                    {
                        if (String.Equals(actualPath, di.FullName, StringComparison.OrdinalIgnoreCase))
							return 0;
                    }

                    return 1;
                }
                else
                {
                    string pathName = System.IO.Path.GetFullPath(fi.Path);
                    // A file condition needs the full paths to be equal, ignoring case.
                    if (!String.Equals(actualPath, pathName, StringComparison.OrdinalIgnoreCase))
                    {
                        return 1;
                    }
                }

                return 0;
            }
        }
    }
}
