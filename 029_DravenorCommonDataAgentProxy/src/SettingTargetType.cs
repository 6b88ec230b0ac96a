namespace Dravenor.Common.Data.Agent.Proxy
{
    /// <summary>
    /// The registry value types a user-assigned registry value names in TargetType.
    /// </summary>
    public static class SettingTargetType
    {
        public const string DWord = "REG_DWORD";
        public const string String = "REG_SZ";
        public const string ExpandString = "REG_EXPAND_SZ";
        public const string MultiString = "REG_MULTI_SZ";
        public const string Binary = "REG_BINARY";
    }
}
