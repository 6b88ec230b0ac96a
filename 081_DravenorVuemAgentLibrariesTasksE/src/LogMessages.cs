/*
 * Holds the log texts of user DSN and virtual drive actions as composite format strings. Arguments
 * fill placeholders by position; extra arguments are ignored, but too few for the highest index
 * make string.Format throw FormatException.
 */
namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Messages of the user DSN and virtual drive executors; they take the action name, its id and,
    /// where given, the action type.
    /// </summary>
    internal static class LogMessages
    {
        /// <summary>
        /// Three arguments; ("Sales", 7, 0) gives "Processing user DSN 'Sales' (id 7), action type
        /// 0".
        /// </summary>
        internal const string EXECUTING_USER_DSN_ACTION = "Processing user DSN '{0}' (id {1}), action type {2}";
        /// <summary>
        /// The details variant takes only name and id, unlike the three-argument line below it.
        /// </summary>
        internal const string REVERTING_USER_DSN_ACTION_DETAILS = "Reverting user DSN '{0}' (id {1})";
        internal const string REVERTING_USER_DSN_ACTION = "Reverting user DSN '{0}' (id {1}), action type {2}";
        internal const string EDITING_USER_DSN_ACTION = "Editing existing user DSN '{0}' (id {1})";
        internal const string TARGET_DRIVER_LEVEL_ACTION_DETAILS = "User DSN '{0}' (id {1}): using the SQL Server driver";
        internal const string EDITING_USER_DSN_WITH_EXT_CREDS = "Editing user DSN '{0}' (id {1}) with external credentials";
        internal const string EDITING_USER_DSN_WITH_INTEGRATED_CREDS = "Editing user DSN '{0}' (id {1}) with integrated credentials";
        /// <summary>
        /// No placeholders, so it names neither the DSN nor its id.
        /// </summary>
        internal const string DB_EXT_CRED_ERROR_DECRYPTING_PASS = "Unable to decrypt the external credentials password";
        internal const string USER_DSN_EDIT_ERROR = "Failed to edit user DSN '{0}' (id {1})";
        internal const string CREATING_USER_DSN_ACTION = "Creating user DSN '{0}' (id {1})";
        internal const string CREATING_USER_DSN_WITH_EXT_CREDS = "Creating user DSN '{0}' (id {1}) with external credentials";
        internal const string CREATING_INTEGRATED_USER_DSN = "Creating user DSN '{0}' (id {1}) with integrated credentials";
        internal const string USER_DSN_CREATION_ERROR = "Failed to create user DSN '{0}' (id {1})";
        internal const string SETTING_USER_DSN_SQL_LAST_USER = "User DSN '{0}' (id {1}): setting the last user";
        internal const string REMOVING_USER_DSN_ACTION_PREVIOUSLY_EXISTING = "Removing previously existing user DSN '{0}' (id {1})";
        internal const string USER_DSN_REMOVALL_ERROR = "Failed to remove user DSN '{0}' (id {1})";
        /// <summary>
        /// The text reports a missing user DSN, taking its name and id.
        /// </summary>
        internal const string FILE_DOESNT_EXIST_LOG = "User DSN '{0}' (id {1}) doesn't exist";

        /// <summary>
        /// The virtual drive texts follow the DSN pattern: the processing and reverting lines take
        /// three arguments, the others two.
        /// </summary>
        internal const string EXECUTING_VIRTUAL_DRIVE_ACTION = "Processing virtual drive '{0}' (id {1}), action type {2}";
        internal const string REVERTING_VIRTUAL_DRIVE_ACTION_DETAILS = "Reverting virtual drive '{0}' (id {1})";
        internal const string REVERTING_VIRTUAL_DRIVE_ACTION = "Reverting virtual drive '{0}' (id {1}), action type {2}";
        internal const string MAPPING_VIRTUAL_DRIVE = "Mapping virtual drive '{0}' (id {1})";
        internal const string VIRTUAL_DRIVE_MAPPING_ERROR = "Failed to map virtual drive '{0}' (id {1})";
        internal const string DELETING_PREVIOUS_VIRTUAL_DRIVE = "Deleting previous virtual drive '{0}' (id {1})";
        /// <summary>
        /// Reports that the drive letters in use could not be read, for the drive named by the
        /// first two arguments.
        /// </summary>
        internal const string ERROR_GETTING_USED_DRVIE_LETTERS = "Virtual drive '{0}' (id {1}): unable to read the drive letters in use";
        /// <summary>
        /// This line and the next have no placeholders, so they don't identify the drive.
        /// </summary>
        internal const string SETTING_VIRTUAL_DRIVE_AS_HOME_DRIVE = "Setting virtual drive as home drive";
        internal const string REVERTING_SET_VIRTUAL_DRIVE_AS_HOME_DRIVE = "Reverting virtual drive as home drive";
    }
}
