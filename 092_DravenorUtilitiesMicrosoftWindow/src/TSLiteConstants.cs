namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    internal static class TSLiteConstants
    {
        /// <summary>
        /// Domain part under which the built-in local groups (Administrators, Users...) resolve
        /// to a SID when the machine name does not.
        /// </summary>
        public const string DOMAIN_MACHINE_NAME = "BUILTIN";
    }
}
