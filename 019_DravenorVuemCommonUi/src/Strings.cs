namespace Dravenor.Vuem.Common.Ui
{
    /// <summary>
    /// Pseudo drive letters offered beside A-Z by the filter drive letter dialog.
    /// </summary>
    internal static class Strings
    {
        /// <summary>The drive the rule is evaluated on (the fixed disk).</summary>
        internal const string VuemRuleFilterFixedDiskDrvLetter = "#";

        /// <summary>Every disk.</summary>
        internal const string VuemRuleFilterAllDiskDrvLetter = "*";
    }
}
