namespace Dravenor.Vuem.Agent.Libraries.Tasks.Controllers
{
    /// <summary>
    /// Lookup of the task controllers' hidden log texts. Nothing is decoded here: a lookup hands
    /// back the key it was given, and the named texts are their own names.
    /// </summary>
    internal static class Resources
    {
        internal static string GetValue(string key)
        {
            return key;
        }

        internal const string STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_1 = nameof(STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_1);
        internal const string STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_2 = nameof(STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_2);
        internal const string STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_3 = nameof(STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_3);
        internal const string STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_4 = nameof(STR_VUEM_DETAILED_LOG_TASK_USER_ACTIONS_GROUPS_RULES_PARSING_4);

        internal static class Localized
        {
            internal const string Agent_Misc_UserService_AppsList_Retrieve = nameof(Agent_Misc_UserService_AppsList_Retrieve);
            internal const string Agent_Misc_UserService_AppsList_Retrieve_Error = nameof(Agent_Misc_UserService_AppsList_Retrieve_Error);
        }
    }
}
