/*
 * Maps seven RuleCollectionType values to lowercase text names in a static table built once, when
 * the class is first used; SelfElevation, for instance, maps to "self-elevation". A value absent
 * from the table has no entry.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries.PrivilegeMgmt
{
    /// <summary>
    ///     Extensions to retrieve the string corresponding to each file type
    /// </summary>
    public static class RuleCollectionTypeExtension
    {
        private static readonly Dictionary<RuleCollectionType, string> TypeToStr = new Dictionary<RuleCollectionType, string>
        {
            {RuleCollectionType.Exe, "exe"},
            {RuleCollectionType.Msi, "msi"},
            {RuleCollectionType.Scripts, "scripts"},
            {RuleCollectionType.Appx, "appx"},
            {RuleCollectionType.Dll, "dll"},
            {RuleCollectionType.SelfElevation, "self-elevation"},
            {RuleCollectionType.Cpl, "cpl"}
        };
    }
}
