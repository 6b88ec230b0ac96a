using Obrotro.UpdateServices.UpdateAgent.Model;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// The install state machine as the install steps (<see cref="IInstallConfig"/>) see it.
    /// </summary>
    internal interface IInstallManager
    {
        void Start();

        void Reset();

        InstallManager.InstallManagerState State { get; set; }

        bool Reboot { get; set; }

        bool Resume { get; set; }

        string UpdateFile { get; set; }

        UpgradeInfo UpgradeInfo { get; set; }

        string Error { get; set; }
    }

    /// <summary>
    /// The install steps of one kind of component, driven by <see cref="InstallManager"/>.
    /// </summary>
    internal interface IInstallConfig
    {
        void OnDownloadAndValidate(IInstallManager manager);

        void OnInstall(IInstallManager manager);

        void OnReboot(IInstallManager manager);

        void OnResume(IInstallManager manager);
    }
}
