namespace ShareFile.Client.Windows.Models.Types.ServiceCommands
{
    /// <summary>
    /// Commands a client can send to the service over its command pipe.
    /// </summary>
    public enum CommandType
    {
        UninstallSync,
        InstallUpgrade
    }
}
