namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// How the application is launched; chosen in Initialise from the policy that holds the
    /// application library id, or DualAdmin when none does.
    /// </summary>
    public enum LaunchingMode
    {
        SingleAdmin,
        DualAdmin,
        Msix,
        AppAttach
    }
}
