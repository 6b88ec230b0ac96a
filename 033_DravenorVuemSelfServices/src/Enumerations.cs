namespace Dravenor.Vuem.SelfServices
{
    /// <summary>
    /// State of an assigned application (VUEMUserAssignedApplication.State).
    /// </summary>
    internal enum UserAssignedApplicationsState
    {
        Maintenance = 2
    }

    /// <summary>
    /// AppType of an assigned application; 3 is the remote virtual machine (published) application.
    /// </summary>
    internal enum UserAssignedApplicationsType
    {
        XenApp = 3
    }
}
