/*
 * Holds one published application of an App-V package and serves its details on demand through
 * GetRequestedData. A caller passes a bit mask of AppData flags, and each requested item comes
 * back in a new AppVAppData. Items are fetched lazily: some from the parent AppVServerPackage's
 * configs, and some from a package manifest that is loaded on first use. Each result is cached in
 * a field, with a bit set in m_DataFetched so later requests reuse it. FTA, launcher-argument and
 * result-holder types are kept alongside.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// Class to represent AppVServer Publish application
    /// </summary>
    public class AppVServerApplication
    {
        /// <summary>
        /// Flags of the data already fetched
        /// </summary>
        private int m_DataFetched;

        /// <summary>
        /// Appx Manifest object
        /// </summary>
        private AppVPackageManifest m_appxManifest;

        /// <summary>
        /// Appv Server Object
        /// </summary>
        private AppVServerPackage m_appVServerPackage;

        /// <summary>
        /// Is target in Manifest?
        /// </summary>
        private bool m_targetInPackage;

        /// <summary>
        /// Gets and Sets Name
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Gets and Sets PackageId
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Gets and Sets AppId
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets and Sets Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets and Sets PackageDescription
        /// </summary>
        public string PackageDescription { get; set; }

        /// <summary>
        /// Gets and Sets PackageVersionGuid
        /// </summary>
        public string PackageVersionGuid { get; set; }

        /// <summary>
        /// Gets and Sets PackageLocation
        /// </summary>
        public string PackageLocation { get; set; }

        /// <summary>
        /// Gets and Sets PackageVersion
        /// </summary>
        public string PackageVersion { get; set; }

        /// <summary>
        /// Gets and Sets  Users
        /// </summary>
        public IEnumerable<string> Users { get; set; }

        /// <summary>
        /// Gets and Sets  Ftas
        /// </summary>
        public AppFta[] Ftas { get; set; }

        /// <summary>
        /// Gets and Sets Icon
        /// </summary>
        public IEnumerable<byte> Icon { get; set; }

        /// <summary>
        /// Gets and Sets WorkingDir
        /// </summary>
        public string WorkingDir { get; set; }

        /// <summary>
        /// Gets and Sets PackageName
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Init FTA with count
        /// </summary>
        public void InitFta(int count)
        {
            // A count of zero gives an empty array and a negative count throws. Each slot gets a
            // blank AppFta rather than null.
            AppFta[] appFtas = new AppFta[count];
            for (int i = 0; i < count; i++)
            {
                appFtas[i] = new AppFta();
            }
            // This does not set the FTA fetched bit, so a later GetRequestedData call asking for
            // FTAs overwrites these entries from the package config.
            Ftas = appFtas;
        }

        /// <summary>
        /// Gets and Sets CmdLineArg
        /// </summary>
        public string CmdLineArg { get; set; }

        /// <summary>
        /// Gets and Sets ExecPath
        /// </summary>
        public string ExecPath { get; set; }


        /// <summary>
        /// constructor
        /// </summary>
        public AppVServerApplication()
        {
        }


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="appName"></param>
        /// <param name="packageLocation"></param>
        /// <param name="packageKey"></param>
        /// <param name="versionGuid"></param>
        /// <param name="packageVersion"></param>
        /// <param name="parentAppVServerPackage"></param>
        public AppVServerApplication(string appId, string appName, string packageLocation, string packageKey, string versionGuid, string packageVersion, AppVServerPackage parentAppVServerPackage)
        {
            Logger.LogEntry(".ctor");
            this.AppId = appId;
            this.Name = appName;
            this.PackageLocation = packageLocation;
            this.PackageId = packageKey;
            // The parent must not be null, since its name and description are read just below and
            // its config lookups are used later.
            this.m_appVServerPackage = parentAppVServerPackage;
            this.PackageVersionGuid = versionGuid;
            this.PackageVersion = packageVersion;
            this.PackageName = parentAppVServerPackage.PackageName;
            // The set bits of this starting mask count as already fetched. Any AppData flag that
            // shares a bit with it is served from the field values set here and never queried from
            // the package or manifest.
            this.m_DataFetched = 40;
            this.PackageDescription = parentAppVServerPackage.Description;
            Logger.LogExit(".ctor");
        }


        /// <summary>
        /// Get Requested Data
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public AppVAppData GetRequestedData(int request)
        {

            Logger.LogEntry("GetRequestedData");
            AppVAppData appData;
            try
            {
                appData = new AppVAppData();

                // The manifest is loaded at most once per instance, and only before any item is
                // examined. Every later branch that reads m_appxManifest depends on this load
                // having succeeded; any failure is logged and rethrown.
                if (m_appxManifest == null)
                {
                    m_appxManifest = AppVPackageManifest.GetPkgManifest(PackageLocation);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("General Exception occurred while calling constructor.", e);
                throw;
            }

            // Each item follows the same pattern: if the requested bit is already set in
            // m_DataFetched, reuse the cached field; otherwise fetch it, store it and set the bit.
            if ((request & (int)AppData.AppArgs) != 0)
            {
                Logger.LogMessage("Fetching Argses", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppArgs) != 0)
                {
                    appData.Args = this.CmdLineArg;
                }
                else
                {
                    try
                    {
                        this.CmdLineArg = m_appVServerPackage.GetCmdLineArgs(this.AppId);
                        appData.Args = this.CmdLineArg;
                        // The bit is set only after a successful fetch. A null result is still
                        // cached, because the bit is set whatever value came back.
                        m_DataFetched |= (int)AppData.AppArgs;
                    }
                    catch (NullReferenceException e)
                    {
                        // Null-reference and XML errors are logged but not rethrown, so Args stays
                        // null and the bit stays clear. The next request for arguments tries
                        // again.
                        Logger.LogError("Null Reference Exception occurred while fetching command line args.", e);
                    }
                    catch (XmlException e)
                    {
                        Logger.LogError("Xml Exception occurred while fetching command line args.", e);
                    }
                }
            }

            if ((request & (int)AppData.AppFtas) != 0)
            {
                Logger.LogMessage("Fetching Fta", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppFtas) != 0)
                {
                    appData.Ftas = this.Ftas;
                }
                else
                {
                    try
                    {
                        // Null comes back when the parent has no deployment config yet, and that
                        // null is cached like any other result.
                        this.Ftas = m_appVServerPackage.GetFtas(this.AppId);
                        appData.Ftas = this.Ftas;
                        m_DataFetched |= (int)AppData.AppFtas;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("General Exception occurred while fetching ftas.", e);
                        throw;
                    }
                }
            }

            if ((request & (int)AppData.AppAssignedUsers) != 0)
            {
                Logger.LogMessage("Fetching users", "GetRequestedData");

                if ((m_DataFetched & (int)AppData.AppAssignedUsers) != 0)
                {
                    appData.Users = this.Users;
                }
                else
                {
                    try
                    {
                        // The entitlement rules live in the parent package; the result, possibly
                        // null, is cached.
                        this.Users = m_appVServerPackage.GetEntitlements(this.AppId);
                        appData.Users = this.Users;
                        m_DataFetched |= (int)AppData.AppAssignedUsers;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("General Exception occurred while fetching users.", e);
                        throw;
                    }
                }
            }

            if ((request & (int)AppData.AppIcon) != 0)
            {
                Logger.LogMessage("Fetching Icon", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppIcon) != 0)
                {
                    appData.Icon = this.Icon;
                }
                else
                {
                    try
                    {
                        // Icon, executable path, working directory, app version, package version
                        // and version GUID all come from the manifest loaded above.
                        this.Icon = m_appxManifest.GetIcon(this.AppId);
                        appData.Icon = this.Icon;
                        m_DataFetched |= (int)AppData.AppIcon;
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("General Exception occurred while fetching Icon.", e);
                        throw;
                    }
                }
            }

            if ((request & (int)AppData.AppExecPath) != 0)
            {
                Logger.LogMessage("Fetching Exec Path", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppExecPath) != 0)
                {
                    appData.ExecPath = this.ExecPath;
                }
                else
                {
                    // Unlike the arguments branch, this fetch and the ones below have no handler,
                    // so manifest errors propagate to the caller and the bit stays clear.
                    this.ExecPath = m_appxManifest.GetExecutablePath(this.AppId);
                    appData.ExecPath = this.ExecPath;
                    m_DataFetched |= (int)AppData.AppExecPath;
                }
            }

            if ((request & (int)AppData.AppWorkingDir) != 0)
            {
                Logger.LogMessage("Fetching Working Directory", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppWorkingDir) != 0)
                {
                    appData.WorkingDir = this.WorkingDir;
                }
                else
                {
                    this.WorkingDir = m_appxManifest.GetWorkingDirectory(this.AppId);
                    appData.WorkingDir = this.WorkingDir;
                    m_DataFetched |= (int)AppData.AppWorkingDir;
                }
            }

            if ((request & (int)AppData.AppVersion) != 0)
            {
                Logger.LogMessage("Fetching Version", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppVersion) != 0)
                {
                    appData.Version = this.Version;
                }
                else
                {
                    this.Version = m_appxManifest.GetAppVersion(this.AppId);
                    appData.Version = this.Version;
                    m_DataFetched |= (int)AppData.AppVersion;
                }
            }

            if ((request & (int)AppData.AppPackageVersion) != 0)
            {
                Logger.LogMessage("Fetching PackageVersion", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppPackageVersion) != 0)
                {
                    appData.PackageVersion = this.PackageVersion;
                }
                else
                {
                    // The manifest's package version replaces the value that was copied in from
                    // the constructor.
                    this.PackageVersion = m_appxManifest.PackageVersion;
                    appData.PackageVersion = this.PackageVersion;
                    m_DataFetched |= (int)AppData.AppPackageVersion;
                }
            }

            if ((request & (int)AppData.AppPackageVersionGuid) != 0)
            {
                Logger.LogMessage("Fetching PackageVersionGuid", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppPackageVersionGuid) != 0)
                {
                    appData.PackageVersionGuid = this.PackageVersionGuid;
                }
                else
                {
                    this.PackageVersionGuid = m_appxManifest.PackageVersionGuid;
                    appData.PackageVersionGuid = this.PackageVersionGuid;
                    m_DataFetched |= (int)AppData.AppPackageVersionGuid;
                }
            }

            if ((request & (int)AppData.AppPackageDescription) != 0)
            {
                Logger.LogMessage("AppVServerPackage::GetRequestedData - Fetching PackageDescription", "GetRequestedData");
                if ((m_DataFetched & (int)AppData.AppPackageDescription) != 0)
                {
                    appData.PackageDescription = this.PackageDescription;
                }
                else
                {
                    // The description comes from the parent package rather than the manifest,
                    // picking up any change made to it since the constructor copied it.
                    this.PackageDescription = m_appVServerPackage.Description;
                    appData.PackageDescription = this.PackageDescription;
                    m_DataFetched |= (int)AppData.AppPackageDescription;
                }
            }

            Logger.LogMessage("Fetching TargetInPackage", "GetRequestedData");
            // TargetInPackage is filled on every call, whatever the request mask says, so the
            // manifest is queried for it on the first call even when it was not asked for.
            if ((m_DataFetched & (int)AppData.AppTargetInPackage) != 0)
            {
                appData.TargetInPackage = m_targetInPackage;
            }
            else
            {
                m_targetInPackage = m_appxManifest.GetTargetInPackage(this.AppId);
                appData.TargetInPackage = m_targetInPackage;
                m_DataFetched |= (int)AppData.AppTargetInPackage;
            }

            // Package name, sequence location and name are plain fields already set, so they are
            // copied without caching or any lookup.
            if ((request & (int)AppData.AppPackageName) != 0)
            {
                Logger.LogMessage("Fetching Pkg Name", "GetRequestedData");
                appData.PackageName = this.PackageName;
            }

            if ((request & (int)AppData.AppSeqLoc) != 0)
            {
                Logger.LogMessage("Fetching Sequence Location", "GetRequestedData");
                appData.SeqLoc = this.PackageLocation;
            }

            if ((request & (int)AppData.AppName) != 0)
            {
                Logger.LogMessage("Fetching Name", "GetRequestedData");
                appData.Name  = this.Name;
            }

            Logger.LogExit("GetRequestedData");
            // Items not requested keep their defaults, null or false, in the returned object,
            // apart from TargetInPackage.
            return appData;
        }
    }

    /// <summary>
    /// AppFta
    /// </summary>
    public class AppFta
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Extension
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Mime Type
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AppFta()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="extension"></param>
        /// <param name="mimeType"></param>
        public AppFta(string name, string description, string extension, string mimeType)
        {
            this.Name = name;
            this.Description = description;
            this.Extension = extension;
            this.MimeType = mimeType;
        }

        /// <summary>
        /// To String Function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only the extension is shown; a null extension formats as an empty string.
            return string.Format(CultureInfo.CurrentCulture, "{0}", this.Extension);
        }
    }

    /// <summary>
    /// LauncherArg
    /// </summary>
    public class LauncherArg
    {
        /// <summary>
        /// Gets and Sets AppId
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets and Sets PackageId
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Gets and Sets AppVPublishingServer
        /// </summary>
        public string AppVPublishingServer { get; set; }

        /// <summary>
        /// Gets and Sets Args
        /// </summary>
        public string Args { get; set; }

        /// <summary>
        /// Gets and Sets SeqLoc
        /// </summary>
        public string SeqLoc { get; set; }

        /// <summary>
        /// Gets and Sets TargetInPackage
        /// </summary>
        public bool TargetInPackage { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="packageId"></param>
        /// <param name="appVPublishingServer"></param>
        /// <param name="seqLocation"></param>
        /// <param name="targetInPackage"></param>
        /// <param name="args"></param>
        public LauncherArg(string appId, string packageId, string appVPublishingServer, string seqLocation, string targetInPackage, string args)
        {
            Logger.LogEntry(".ctor");
            this.AppId = appId;
            this.PackageId = packageId;
            this.AppVPublishingServer = appVPublishingServer;
            this.SeqLoc = seqLocation;
            this.Args = args;
            bool result = false;
            // Parsing accepts "true" or "false" in any letter case. Null or any other text leaves
            // TargetInPackage at false instead of throwing.
            if (bool.TryParse(targetInPackage, out result))
            {
                this.TargetInPackage = result;
            }
            
            Logger.LogExit(".ctor");
        }
    }

    /// <summary>
    /// AppVAppData
    /// </summary>
    public class AppVAppData
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Users
        /// </summary>
        public IEnumerable<string> Users { get; set; }

        /// <summary>
        /// Ftas
        /// </summary>
        public AppFta[] Ftas { get; set; }

        /// <summary>
        /// Icon
        /// </summary>
        public IEnumerable<byte> Icon { get; set; }

        /// <summary>
        /// WorkingDir
        /// </summary>
        public string WorkingDir { get; set; }

        /// <summary>
        /// PackageName
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Args
        /// </summary>
        public string Args { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// PackageVersion
        /// </summary>
        public string PackageVersion { get; set; }

        /// <summary>
        /// PackageVersionGuid
        /// </summary>
        public string PackageVersionGuid { get; set; }

        /// <summary>
        /// ExecPath
        /// </summary>
        public string ExecPath { get; set; }

        /// <summary>
        /// SeqLoc
        /// </summary>
        public string SeqLoc { get; set; }

        /// <summary>
        /// TargetInPackage
        /// </summary>
        public bool TargetInPackage { get; set; }

        /// <summary>
        /// PackageDescription
        /// </summary>
        public string PackageDescription { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AppVAppData()
        { }
    }
}
