using System.Text.RegularExpressions;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// This class provides regex using a wildcard string as input.
    /// e.g. 
    /// new Wildcard("*")
    /// </summary>
    public class Wildcard : Regex
    {
        #region Constructor

        /// <summary>
        /// Creates a new wildcard input
        /// </summary>
        /// <param name="pattern">the regex pattern</param>
        public Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        /// <summary>
        /// Creates a new wildcard input
        /// </summary>
        /// <param name="pattern">the regex pattern</param>
        /// <param name="options">the wildcard options for determining type of evaluation</param>
        public Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        #endregion

        /// <summary>
        /// Converts a wildcard to regex for evaluations
        /// </summary>
        /// <param name="pattern">the wildcard pattern to work from</param>
        /// <returns>the new pattern</returns>
        public static string WildcardToRegex(string pattern)
        {
            // The pattern is escaped first, so only * and ? act as wildcards; "a*.txt" becomes
            // "^a.*\.txt$". The ^ and $ anchors make it match the whole string.
            return "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}
