/*
 * Maps each rule collection type to the name of the setting that stores its enforcement state;
 * these names are the same strings the generator creators look up.
 */
using System.Collections.Generic;
namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    public static class RuleCollectionTypeExtension
    {
        /// <summary>
        /// The five entries must stay in step with the EnforcementSettingName values of the
        /// generator creators.
        /// </summary>
        private static readonly Dictionary<RuleCollectionType, string> _enforcementSettingDictionary = new Dictionary<RuleCollectionType, string>()
        {
            {RuleCollectionType.Exe, "SystemConfiguration_AppLocker_State_Exe"},
            {RuleCollectionType.Msi, "SystemConfiguration_AppLocker_State_Msi"},
            {RuleCollectionType.Scripts, "SystemConfiguration_AppLocker_State_Script"},
            {RuleCollectionType.Appx, "SystemConfiguration_AppLocker_State_Appx"},
            {RuleCollectionType.Dll, "SystemConfiguration_AppLocker_State_Dll"},
        };

        public static string GetEnforcementSetting(this RuleCollectionType ruleCollectionType)
        {
            if (ruleCollectionType == RuleCollectionType.NotSpecified)
            {
                return string.Empty;
            }
            // NotSpecified yields an empty string above; any value absent from the dictionary
            // makes the indexer throw KeyNotFoundException.
            return _enforcementSettingDictionary[ruleCollectionType];
        }
    }
}
