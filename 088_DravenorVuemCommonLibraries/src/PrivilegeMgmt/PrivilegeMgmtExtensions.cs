/*
 * Maps a rule collection name to RuleCollectionType by exact, case-sensitive match.
 */
namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    public static class PrivilegeMgmtExtensions
    {
        public static RuleCollectionType ToWemFormat(this string ruleCollectionTypeString)
        {
            switch (ruleCollectionTypeString)
            {
                case "Msi":
                    return RuleCollectionType.Msi;
                case "Exe":
                    return RuleCollectionType.Exe;
                // The input is the singular "Script", while the enum member is Scripts.
                case "Script":
                    return RuleCollectionType.Scripts;
                case "Appx":
                    return RuleCollectionType.Appx;
                case "Dll":
                    return RuleCollectionType.Dll;
                case "Cpl":
                    return RuleCollectionType.Cpl;
                // Any other text, including other casing such as "exe", and null fall here and map
                // to NotSpecified instead of throwing.
                default:
                    return RuleCollectionType.NotSpecified;
            }
        }
    }
}
