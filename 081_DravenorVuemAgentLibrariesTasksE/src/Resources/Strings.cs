/*
 * Keeps the log texts of file system and ini file operations as composite format strings, next to
 * three constants that are not messages: a wildcard prefix, a path separator and a regular
 * expression for a trailing wildcard extension. Too few arguments for a placeholder index make
 * string.Format throw FormatException.
 */
namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors.Resources
{
    /// <summary>
    /// Messages and patterns of the file system and ini file executors. Messages take the action
    /// name, its id and one detail.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Example: ("Logs", 12, 0) gives "Processing file system operation 'Logs' (id 12), action
        /// type 0".
        /// </summary>
        internal const string VuemFilesystemOperationExecutor001 = "Processing file system operation '{0}' (id {1}), action type {2}";
        internal const string VuemFilesystemOperationExecutor002 = "File system operation '{0}' (id {1}): source '{2}' doesn't exist or can't be reached";
        internal const string VuemFilesystemOperationExecutor003 = "File system operation '{0}' (id {1}): source '{2}' is a file, a folder is expected";
        internal const string VuemFilesystemOperationExecutor004 = "File system operation '{0}' (id {1}): source '{2}' found";
        /// <summary>
        /// Same text as 003, so a log line alone does not show which of the two was written.
        /// </summary>
        internal const string VuemFilesystemOperationExecutor005 = "File system operation '{0}' (id {1}): source '{2}' is a file, a folder is expected";
        internal const string VuemFilesystemOperationExecutor006 = "File system operation '{0}' (id {1}): copying file '{2}'";
        internal const string VuemFilesystemOperationExecutor007 = "File system operation '{0}' (id {1}): deleting file '{2}'";
        internal const string VuemFilesystemOperationExecutor008 = "File system operation '{0}' (id {1}): moving file '{2}'";
        internal const string VuemFilesystemOperationExecutor009 = "File system operation '{0}' (id {1}): copying folder '{2}'";
        internal const string VuemFilesystemOperationExecutor010 = "File system operation '{0}' (id {1}): failed to copy folder '{2}'";
        internal const string VuemFilesystemOperationExecutor011 = "File system operation '{0}' (id {1}): deleting folder '{2}'";
        internal const string VuemFilesystemOperationExecutor012 = "File system operation '{0}' (id {1}): failed to delete folder '{2}'";
        internal const string VuemFilesystemOperationExecutor013 = "File system operation '{0}' (id {1}): deleting the content of folder '{2}'";
        internal const string VuemFilesystemOperationExecutor014 = "File system operation '{0}' (id {1}): failed to delete the content of folder '{2}'";
        internal const string VuemFilesystemOperationExecutor015 = "File system operation '{0}' (id {1}): moving folder '{2}'";
        internal const string VuemFilesystemOperationExecutor016 = "File system operation '{0}' (id {1}): moving the content of folder '{2}'";
        /// <summary>
        /// Not a message: a wildcard fragment which, followed by an extension such as log, forms
        /// the search pattern *.log.
        /// </summary>
        internal const string VuemFilesystemOperationExecutor017 = "*.";
        /// <summary>
        /// Needs four arguments; {2} and {3} are joined with nothing between, so a folder without a
        /// trailing backslash runs into the name.
        /// </summary>
        internal const string VuemFilesystemOperationExecutor018 = "File system operation '{0}' (id {1}): '{2}{3}' already exists and is not overwritten";
        /// <summary>
        /// Same text as 006, as 020 is for 007.
        /// </summary>
        internal const string VuemFilesystemOperationExecutor019 = "File system operation '{0}' (id {1}): copying file '{2}'";
        internal const string VuemFilesystemOperationExecutor020 = "File system operation '{0}' (id {1}): deleting file '{2}'";
        internal const string VuemFilesystemOperationExecutor021 = "File system operation '{0}' (id {1}): failed to create target folder '{2}'";
        internal const string VuemFilesystemOperationExecutor022 = "File system operation '{0}' (id {1}): target folder '{2}' already exists";
        internal const string VuemFilesystemOperationExecutor023 = "File system operation '{0}' (id {1}): creating folder '{2}'";
        /// <summary>
        /// Verbatim string holding one backslash, the Windows path separator.
        /// </summary>
        internal const string VuemFilesystemOperationExecutor024 = @"\";
        /// <summary>
        /// Matches a path ending in a literal *. and an extension without backslashes, captured as
        /// group 1: C:\Logs\*.log gives log, while C:\Logs\*.log\old fails because the capture
        /// cannot cross a backslash. Not anchored at the start, so a*.txt also matches.
        /// </summary>
        internal const string VuemFilesystemOperationExecutor025 = @"\*\.([^\\]+)$";
        internal const string VuemFilesystemOperationExecutor026 = "File system operation '{0}' (id {1}): wildcard on extension '{2}'";

        internal const string VuemIniFileOperationExecutor001 = "Processing ini file operation '{0}' (id {1}), action type {2}";
        /// <summary>
        /// This line and the next have no third placeholder, so they need only the name and id.
        /// </summary>
        internal const string VuemIniFileOperationExecutor002 = "Ini file operation '{0}' (id {1}): opening the ini file";
        internal const string VuemIniFileOperationExecutor003 = "Ini file operation '{0}' (id {1}): writing the value";
    }
}
