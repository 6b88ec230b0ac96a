using System;
using System.IO;

namespace JalvaRa.Utils
{
    public static class PathUtil
    {
        /// <summary>
        /// Ensures the path given is an absolute path with no escape characters, and is
        /// lowercase.
        /// </summary>
        /// <param name="path">The path to normalize</param>
        /// <returns>The normalized path</returns>
        public static string NormalizePath(string path)
        {
            // new Uri(path) needs an absolute path or file URI and throws on a relative one.
            // Trailing separators are trimmed and the result is lowercased. Example: "C:\Data\"
            // gives "c:\data". A drive root such as "C:\" loses its backslash and becomes "c:".
            return Path.GetFullPath(new Uri(path).LocalPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .ToLowerInvariant();
        }
    }
   
}
