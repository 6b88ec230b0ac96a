namespace Dravenor.Utilities.Security
{
    /// <summary>
    /// Patterns that tell account SIDs apart from names.
    /// </summary>
    internal static class ProcessManager
    {
        /// <summary>
        /// Any SID in string form, such as S-1-5-18 or S-1-5-21-1004336348-1177238915-682003330-512.
        /// </summary>
        public const string VUEMAnySIDRegExPattern = @"^S-1-\d+(-\d+)+$";
    }
}
