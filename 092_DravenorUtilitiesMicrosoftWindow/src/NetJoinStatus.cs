namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Join state of the computer as NetGetJoinInformation reports it (NETSETUP_JOIN_STATUS).
    /// </summary>
    public enum NetJoinStatus
    {
        NetSetupUnknownStatus = 0,
        NetSetupUnjoined,
        NetSetupWorkgroupName,
        NetSetupDomainName
    }
}
