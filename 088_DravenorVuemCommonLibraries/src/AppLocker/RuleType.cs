namespace Dravenor.Vuem.Common.Libraries.AppLocker
{
    /// <summary>
    /// Same numbering as GeneralConditionType and the first three PrivilegeMgmt RuleType values.
    /// </summary>
    public enum RuleType : int
    {
        File = 0,
        Publisher = 1,
        Hash = 2,

        // Names other parts use for these values.
        Path = File,
    }
}
