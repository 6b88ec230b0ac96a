/*
 * Holds the fixed English texts that the agent libraries write to their log, as compile-time
 * constants. The top-level texts are internal, so only this assembly sees them, while the nested
 * AgentMessages group is public. Each text has one of three shapes: a complete sentence, a
 * composite format string with numbered placeholders for string.Format, or a piece to join to a
 * value by concatenation (a prefix ending in a colon and space, or a suffix starting with a
 * space). Constant values are copied into the calling code at compile time, so another assembly
 * sees a changed text only after it is rebuilt.
 */
namespace Dravenor.Vuem.Agent.Libraries
{
    /// <summary>
    /// Messages logged by the agent libraries.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The first text is for checking the service, the second for when it is found running and
        /// its end is awaited.
        /// </summary>
        internal const string Event_WaitingForCacheRefreshService = "Checking whether the cache refresh service is running";
        internal const string Event_WaitingForCacheRefreshServiceElapsed = "Cache refresh service is running, waiting for it to complete";
        /// <summary>
        /// The texts in this run come in pairs per cache. The "starts" text marks work beginning,
        /// and the "already initialized" text marks that work was skipped because it was done
        /// before.
        /// </summary>
        internal const string Event_AgentDebugTaskRegistryCacheInitialized = "Tasks registry cache already initialized";
        internal const string Event_AgentDebugTaskRegistryCacheInitializationStarts = "Tasks registry cache initialization starts";
        internal const string Event_AgentDebugIconsCacheFolderInitializationStarts = "Icons cache folder initialization starts";
        internal const string Event_AgentDebugIconsCacheFolderInitialized = "Icons cache folder already initialized";
        internal const string Event_AgentDebugIconsCacheIsMissing = "Icons cache folder is missing";
        internal const string Event_AgentDebugCustomBackgroundCacheInitializationStarts = "Custom background cache folder initialization starts";
        internal const string Event_AgentDebugCustomBackgroundCacheInitialized = "Custom background cache folder already initialized";
        internal const string Event_AgentDebugScreenCapturesCacheInitializationStarts = "Screen captures cache folder initialization starts";
        internal const string Event_AgentDebugScreenCapturesCacheInitialized = "Screen captures cache folder already initialized";
        internal const string Event_AgentDebugPinnedIconsCacheFolderInitializationStarts = "Pinned icons cache folder initialization starts";
        internal const string Event_AgentDebugPinnedShortcutsFolderInitializationStarts = "Pinned shortcuts cache folder initialization starts";
        internal const string Event_AgentDebugPinnedShortcutsFolderInitialized = "Pinned shortcuts cache folder initialized";
        internal const string Event_AgentDebugPinnedShortcutsCacheDoesntExist = "Pinned shortcuts cache folder doesn't exist";
        /// <summary>
        /// These are plain sentences with no placeholder and no trailing separator, so any detail
        /// appended must bring its own spacing.
        /// </summary>
        internal const string Event_AgentDebugRemoveUnusedIcons = "Removing unused icons from cache";
        internal const string Event_AgentDebugRemoveUnusedPinnedShortcuts = "Removing unused pinned shortcuts from cache";
        internal const string Event_AgentDebugUserPrinterManagementKeyAlreadyExists = "User printers management key already exists";
        internal const string Event_AgentDebugUserPrinterManagementKeyCreation = "Creating user printers management key";
        /// <summary>
        /// One text covers both a missing file and an unreachable one, so the log does not tell
        /// them apart.
        /// </summary>
        internal const string Event_AgentDebugIOXmlFileExistenceCheckFailure = "XML file doesn't exist or can't be reached";
        internal const string Event_AgentDebugIOIniFileExistenceCheckFailure = "INI file doesn't exist or can't be reached";
        internal const string Event_AgentDebugXmlLoad = "Loading XML file";
        internal const string Event_AgentDebugXmlLoadSucceed = "XML file loaded";
        internal const string Event_AgentDebugXmlDocumentIsEmpty = "XML document is empty";
        /// <summary>
        /// The leading space lets a count be put in front: 3 + this text gives "3 properties found
        /// in XML document".
        /// </summary>
        internal const string Event_AgentDebugPropertiesFound = " properties found in XML document";
        /// <summary>
        /// This needs three arguments, or string.Format throws FormatException. For example, (1,
        /// "Server", "srv01") gives "Property 1 found: name 'Server', value 'srv01'".
        /// </summary>
        internal const string Event_AgentDebugPropertyFound = "Property {0} found: name '{1}', value '{2}'";
        /// <summary>
        /// These take two arguments, and the second follows a colon. For example, ("C:\Cache",
        /// "Access denied") gives "Failed to create directory C:\Cache: Access denied".
        /// </summary>
        internal const string Event_FailToCreateDirectory = "Failed to create directory {0}: {1}";
        internal const string Event_FailLnkCopyExecution = "Failed to copy shortcut {0}: {1}";
        internal const string Event_FailDesktopLnkCopyExecution = "Failed to copy desktop shortcut {0}: {1}";
        internal const string Event_AgentDebugRegValueNameFetch = "Fetching registry value name";
        /// <summary>
        /// Texts ending in a colon and space are prefixes: "Registry value name: " + "Path" reads
        /// "Registry value name: Path".
        /// </summary>
        internal const string Event_AgentDebugRegValueNameValue = "Registry value name: ";
        internal const string Event_AgentDebugRegValueParentKeyFetch = "Fetching registry value parent key";
        internal const string Event_AgentDebugRegValueParentKeyValue = "Registry value parent key: ";
        /// <summary>
        /// Each of the three recognized root keys has its own text, and the last text covers any
        /// other root.
        /// </summary>
        internal const string Event_AgentDebugRegValueLMKeyRecognized = "HKEY_LOCAL_MACHINE root key recognized";
        internal const string Event_AgentDebugRegValueCUKeyRecognized = "HKEY_CURRENT_USER root key recognized";
        internal const string Event_AgentDebugRegValueCKeyRecognized = "HKEY_CLASSES_ROOT root key recognized";
        internal const string Event_AgentDebugRegValueCROOTKeyUnrecognized = "Registry root key not recognized";
        internal const string Event_AgentDebugRegValueQueryKeyWithName = "Querying registry key: ";
        /// <summary>
        /// This takes a single placeholder; string.Format ignores any extra arguments.
        /// </summary>
        internal const string Event_AgentDebugRegValueQueryKeyWithNameError = "Registry key {0} can't be opened";
        internal const string Event_AgentDebugRegValueValueQuery = "Querying registry value: ";
        internal const string Event_AgentDebugRegValueValueQueryFailsParsingRegValue = "Registry value {0} not found";

        /// <summary>
        /// Dynamic tokens processing messages
        /// </summary>
        public static class AgentMessages
        {
            /// <summary>
            /// For example, ("Left", "abcdef", 3) gives "Left operation detected on 'abcdef' with
            /// count 3". The simple variant below drops the count and needs only two arguments.
            /// </summary>
            public const string MSG_PROCESS_STRING_OPERATIONS_DETECTED = "{0} operation detected on '{1}' with count {2}";
            public const string MSG_PROCESS_SIMPLE_STRING_OPERATIONS_DETECTED = "{0} operation detected on '{1}'";
            public const string MSG_PROCESS_STRING_OPERATIONS_RESULT = "String operations result: ";
            /// <summary>
            /// These are prefixes, so the offending token is appended after the colon and space.
            /// </summary>
            public const string MSG_ERROR_INVALID_MATH_OPERATION_TYPE = "Invalid operation type in token: ";
            /// <summary>
            /// This needs four arguments. The separator sits in quotes so that a space separator
            /// stays visible, as in "with separator ' ' and selector 2".
            /// </summary>
            public const string MSG_PROCESS_SPLIT_OPERATIONS_DETECTED = "{0} operation detected on '{1}' with separator '{2}' and selector {3}";
            public const string MSG_PROCESS_SPLIT_OPERATIONS_RESULT = "Split operations result: ";
            /// <summary>
            /// This needs four arguments: operation, text, start and length.
            /// </summary>
            public const string MSG_PROCESS_SUBSTRING_OPERATIONS_DETECTED = "{0} operation detected on '{1}' with start {2} and length {3}";
            public const string MSG_ERROR_INVALID_SUBSTRING_OPERATION_TYPE = "Invalid substring operation in token: ";
            public const string MSG_PROCESS_SUBSTRING_OPERATIONS_RESULT = "Substring operations result: ";
            /// <summary>
            /// The token sits in single quotes, so leading or trailing spaces in it show in the
            /// log.
            /// </summary>
            public const string MSG_PROCESS_DYNAMICS_USER_ATTRIBUTE_TOKEN = "Processing user attribute token '{0}'";
            public const string MSG_PROCESS_DYNAMICS_USER_ATTRIBUTE_TOKENS_RESULT = "User attribute tokens result: ";
            public const string MSG_PROCESS_DYNAMIC_PRINTER_ATTRIBUTE_TOKEN = "Processing printer attribute token '{0}'";
            public const string MSG_PROCESS_DYNAMIC_PRINTER_ATTRIBUTE_TOKENS_RESULT = "Printer attribute tokens result: ";
            public const string MSG_PROCESS_DYNAMIC_USER_DN_TOKEN = "Processing user distinguished name token '{0}'";
            public const string MSG_PROCESS_DYNAMIC_USER_DN_TOKEN_RESULT = "User distinguished name tokens result: ";
            /// <summary>
            /// This is a complete sentence with no placeholder; it takes no argument.
            /// </summary>
            public const string MSG_DYNAMIC_GET_USER_DN_ERROR = "Unable to get the user distinguished name";
            public const string MSG_PROCESS_DYNAMIC_REGISTRY_ENTRY_TOKEN = "Processing registry entry token '{0}'";
            public const string MSG_PROCESS_DYNAMIC_REGISTRYENTRY_TOKENS_RESULT = "Registry entry tokens result: ";
            /// <summary>
            /// The XML text needs two arguments (token, file) and the INI text needs three (token,
            /// file, section).
            /// </summary>
            public const string MSG_PROCESS_DYNAMIC_XML_ENTRY_TOKEN = "Processing XML entry token '{0}' from file '{1}'";
            public const string MSG_WARNING_DYNAMIC_XML_ENTRY_EMPTY = "XML entry not found";
            public const string MSG_PROCESS_DYNAMIC_XMLENTRY_TOKENS_RESULT = "XML entry tokens result: ";
            public const string MSG_PROCESS_DYNAMIC_INI_ENTRY_TOKEN = "Processing INI entry token '{0}' from file '{1}', section '{2}'";
            public const string MSG_PROCESS_DYNAMIC_INIENTRY_TOKENS_RESULT = "INI entry tokens result: ";
            /// <summary>
            /// The hash token texts mix shapes: the first is a format string with one placeholder,
            /// and the others are prefixes ending in a colon and space.
            /// </summary>
            public const string MSG_PROCESS_DYNAMIC_HASH_TOKEN = "Processing hash token '{0}'";
            public const string MSG_PROCESS_DYNAMIC_HASH_TOKEN_NOT_FOUND = "Hash token not found: ";
            public const string MSG_PROCESS_DYNAMIC_HASH_TOKENS_RESULT = "Hash tokens result: ";
            public const string MSG_PROCESS_DYNAMIC_HASH_TOKEN_REPLACE = "Hash tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_HASH_TOKEN_NOT_FOUND_OR_DISABLED = "No hash token found or hash tokens disabled in: ";
            /// <summary>
            /// From here on the texts come in pairs per token kind. The REPLACE text is for when
            /// tokens are found, and the INF_TOKEN text is for when none are found. Both are
            /// prefixes, and the examined text follows the colon and space.
            /// </summary>
            public const string MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_USER_REPLACE = "User attribute tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_USER_INF_TOKEN = "No user attribute token found in: ";
            public const string MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_PRINTER_REPLACE = "Printer attribute tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_ATTRIBUTE_TOKEN_PRINTER_INF_TOKEN = "No printer attribute token found in: ";
            public const string MSG_PROCESS_DYNAMIC_USER_DN_TOKEN_REPLACE = "User distinguished name tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_USER_DN_TOKEN_INF_TOKEN = "No user distinguished name token found in: ";
            public const string MSG_PROCESS_DYNAMIC_REGISTRFYENTRY_TOKEN_REPLACE = "Registry entry tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_REGISTRFYENTRY_TOKEN_INF_TOKEN = "No registry entry token found in: ";
            public const string MSG_PROCESS_DYNAMIC_XMLENTRY_TOKEN_REPLACE = "XML entry tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_XMLENTRY_TOKEN_INF_TOKEN = "No XML entry token found in: ";
            public const string MSG_PROCESS_DYNAMIC_INIENTRY_TOKEN_REPLACE = "INI entry tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_INIENTRY_TOKEN_INF_TOKEN = "No INI entry token found in: ";
            /// <summary>
            /// The simple-formula, split, formula and substring pairs follow the same
            /// found/not-found prefix pattern as the pairs above.
            /// </summary>
            public const string MSG_PROCESS_DYNAMIC_SIMPLEFORMULA_TOKEN_REPLACE = "Simple string operation tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_SIMPLEFORMULA_TOKEN_INF_TOKEN = "No simple string operation token found in: ";
            public const string MSG_PROCESS_DYNAMIC_SPLIT_TOKEN_REPLACE = "Split tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_SPLIT_TOKEN_INF_TOKEN = "No split token found in: ";
            public const string MSG_PROCESS_DYNAMIC_FORMULA_TOKEN_REPLACE = "String operation tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_FORMULA_TOKEN_INF_TOKEN = "No string operation token found in: ";
            public const string MSG_PROCESS_DYNAMIC_SUBSTRING_TOKEN_REPLACE = "Substring tokens found, replacing in: ";
            public const string MSG_PROCESS_DYNAMIC_SUBSTRING_TOKEN_INF_TOKEN = "No substring token found in: ";
        }
    }
}
