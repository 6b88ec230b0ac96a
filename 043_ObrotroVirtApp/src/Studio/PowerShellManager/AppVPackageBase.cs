/*
 * Models an App-V package and turns configuration XML text into per-application data.
 * AppVServerPackage fills the common package fields and builds one AppVServerApplication per app
 * ID, keyed in AppIdsApplications. The package's deployment config and its group-keyed user
 * configs are loaded afterwards through AddDeploymentConfig and AddUserConfig. The applications
 * then call back into GetCmdLineArgs, GetFtas and GetEntitlements. Those lookups return null until
 * a deployment config has been added, so the config must be loaded before the applications query
 * their package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    ///  Class to Represent AppVPackages
    /// </summary>
    public class AppVPackageBase
    {
        /// <summary>
        /// User Wise configurations
        /// </summary>
        private readonly Dictionary<string, PkgUserConfig> _pkgUserConfig;

        /// <summary>
        /// Gets and Sets PackageLocation
        /// </summary>
        public string PackageLocation { get; set; }

        /// <summary>
        /// Gets and Sets PackageGuid
        /// </summary>
        public string PackageGuid { get; set; }

        /// <summary>
        /// Gets and Sets VersionGuid
        /// </summary>
        public string VersionGuid { get; set; }

        /// <summary>
        /// Gets and Sets PackageName
        /// </summary>
        public string PackageName { get; set; }

        /// <summary>
        /// Gets and Sets Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets and Sets PackageVersion
        /// </summary>
        public string PackageVersion { get; set; }

        /// <summary>
        /// Gets and Sets Deploy Config
        /// </summary>
        public bool DeployConfig { get; set; }

        /// <summary>
        /// Gets and Sets User Config
        /// </summary>
        public bool UserConfig { get; set; }

        /// <summary>
        /// Gets the PkgDeploymentConfig
        /// </summary>
        public PkgDeploymentConfig PkgDeploymentConfig { get; private set;  }

        /// <summary>
        /// Get the Usewise Pkg config
        /// </summary>
        public Dictionary<string, PkgUserConfig> PkgUserConfig => _pkgUserConfig;

        /// <summary>
        /// Gets the AppId Mapping
        /// </summary>
        public Dictionary<string, AppVServerApplication> AppIdsApplications { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>    
        public AppVPackageBase()
        {
            // Both maps start empty and stay the same instances for the object's lifetime, because
            // they are readonly or have private setters. Callers fill them through the Add methods
            // and CreateApplications, not by replacing them.
            _pkgUserConfig = new Dictionary<string, PkgUserConfig>();
            this.AppIdsApplications = new Dictionary<string, AppVServerApplication>();
        }

        /// <summary>
        /// Gets the applications array
        /// </summary>
        /// <returns></returns>
        public AppVServerApplication[] GetApplications()
        {
            // ToArray takes a snapshot in the dictionary's enumeration order, so applications
            // added later do not appear in an array that was already returned.
            return   AppIdsApplications.Values.ToArray<AppVServerApplication>();
        }

        /// <summary>
        /// Add deployment config
        /// </summary>
        /// <param name="deployConfig"></param>
        /// <returns></returns>
        public bool AddDeploymentConfig(string deployConfig)
        {
            Logger.LogEntry("AddDeploymentConfig");
            try
            {
                // The config arrives as a string but the parser reads a stream, so the text is
                // written into an in-memory buffer. The parser is built inside the using block, so
                // the stream is still open while it reads. Disposing the writer afterwards also
                // closes the stream.
                MemoryStream stream = new MemoryStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(deployConfig);
                    writer.Flush();
                    // Writing leaves the position at the end of the buffer, so without this rewind
                    // the parser would see no data.
                    stream.Position = 0;
                    // This replaces any config added earlier rather than merging with it.
                    this.PkgDeploymentConfig = new PkgDeploymentConfig(stream);
                    // The method either returns true or throws, so callers never see false.
                    return true;
                }
            }
            catch (InvalidConfigFileException e)
            {
                Logger.LogError("Error occurred while reading deploy config stream",e);
                // Parse errors keep their own type so callers can tell a bad file from any other
                // failure, which the next handler wraps in InternalException.
                throw ;
            }
            catch (Exception  e)
            {
                string message = "Error occurred while adding deploy config stream";
                Logger.LogError(message,e);
                throw  new InternalException(message,e);
            } 
            finally
            {
                Logger.LogExit("AddDeploymentConfig");
            }
        }

        /// <summary>
        ///  Get the Ftas from given AppId
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public AppFta[] GetFtas(string appId)
        {
            Logger.LogEntry("GetFtas");
            try
            {
                // With no deployment config loaded, the result is null rather than an empty array.
                if (this.PkgDeploymentConfig != null)
                {
                    Logger.LogMessage("Fetching Fta", "GetFtas");
                    return this.PkgDeploymentConfig.GetFta(appId);              
                }
                return null;
            }
            catch (ArgumentNullException e)
            {   
                Logger.LogError("Argument Null Exception  occurred ",e);
                throw ;
            }
            finally
            {
                Logger.LogExit("GetFtas");
            }
        }

        /// <summary>
        /// Gets the Command line Args from given AppId
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public string GetCmdLineArgs(string appId)
        {
            Logger.LogEntry("GetCmdLineArgs");
            try
            {
                Logger.LogMessage("Fetching Cmd Line Args", "GetCmdLineArgs");
                // Same guard as GetFtas: no deployment config means no arguments, reported as
                // null.
                if (this.PkgDeploymentConfig == null)
                {
                    Logger.LogMessage("Package Deployment Config is Null", "GetCmdLineArgs");
                    return null;
                }
               return this.PkgDeploymentConfig.GetCmdLineArgs(appId);
            }
            finally
            {
                Logger.LogExit("GetCmdLineArgs");
            }
        }

        /// <summary>
        /// Add User Config to Config Stream
        /// </summary>
        /// <param name="userConfig"></param>
        /// <param name="userGroup"></param>
        /// <returns></returns>
        public bool AddUserConfig(string userConfig, string userGroup)
        {
            Logger.LogEntry("AddUserConfig");
            try
            {
                MemoryStream stream = new MemoryStream();
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(userConfig);
                    writer.Flush();
                    stream.Position = 0;
                    // The group name given here becomes the dictionary key that GetEntitlements
                    // later matches against each package user name.
                    PkgUserConfig pkgUserConfig = new PkgUserConfig(stream, userGroup);
                    // Adding a group that is already present makes Dictionary.Add throw. The
                    // general handler below then wraps that in InternalException, and the first
                    // config stays in place.
                    this.PkgUserConfig.Add(userGroup, pkgUserConfig);
                    return true;
                }
            }
            catch (InvalidConfigFileException e)
            {
                Logger.LogError("Invalid Config File Exception  occurred.",e);
                throw ;
            }
            catch (Exception  e)
            {
                string message = "Error occurred while adding user config stream";
                Logger.LogError(message,e);
                throw new InternalException(message,e);
            }
            finally
            {
                Logger.LogExit("AddUserConfig");
            }
        }
    }


    /// <summary>
    /// AppVServerPackage
    /// </summary>
    public class AppVServerPackage : AppVPackageBase
    {
        /// <summary>
        /// users
        /// </summary>
        private readonly string[] _users;

        /// <summary>
        /// Gets and Sets PackageKey
        /// </summary>
        public string PackageKey { get; set; }

        /// <summary>
        /// Gets and Sets Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets the User Names
        /// </summary>
        /// <returns></returns>
        public string[] GetUsers()
        {
            // Returns the stored array itself, so any change a caller makes to its elements is
            // seen by later GetEntitlements calls.
            return _users;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="packageName"></param>
        /// <param name="packageGuid"></param>
        /// <param name="versionGuid"></param>
        /// <param name="packageVersion"></param>
        /// <param name="packageId"></param>
        /// <param name="packageLocation"></param>
        /// <param name="appIdsAndNames"></param>
        /// <param name="packageUsers"></param>
        /// <param name="description"></param>
        public AppVServerPackage(string packageName, string packageGuid, string versionGuid,
            string packageVersion, string packageId, string packageLocation,
            Dictionary<string, string> appIdsAndNames, string[] packageUsers, string description)
        {
            Logger.LogEntry(".ctor");
            try
            {
                // The name and description are set before CreateApplications runs, because each
                // new application copies both from this parent in its constructor.
                this.PackageName = packageName;
                this.PackageGuid = packageGuid;
                this.VersionGuid = versionGuid;
                this.PackageVersion = packageVersion;
                this.Id = packageId;
                this.PackageLocation = packageLocation;
                this.Description = description;
                this._users = packageUsers;
                this.DeployConfig = false;
                this.UserConfig = false;

                StringBuilder pkgKey = new StringBuilder();
                // The key joins the package GUID and ID with an underscore; for example, GUID
                // "abc" and ID "7" give "abc_7". The same string becomes PackageId on every
                // application.
                pkgKey.Append(packageGuid).Append('_').Append(packageId);
                this.PackageKey = pkgKey.ToString();

                // The check comes after the fields are assigned, so a null map still throws
                // ArgumentNullException, but only after the properties are already set.
                if (appIdsAndNames == null)
                {
                    string errString = "Dictionary<> parameters to constructor of AppVServerPackage is null";
                    Logger.LogError(errString);
                    throw new ArgumentNullException("appIdsAndNames", errString);
                }

                // Create AppvServerApplications.
                this.AppIdsApplications.Clear();
                // Keys come from a dictionary and the map was just cleared, so the Add calls
                // inside cannot hit a duplicate key.
                this.CreateApplications(pkgKey.ToString(), this.VersionGuid, this.PackageVersion, this.PackageLocation, appIdsAndNames);
            }
            finally
            {
                Logger.LogExit(".ctor");
            }
        }

        /// <summary>
        /// Gets the user entitlements for given appId
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public IEnumerable<string> GetEntitlements(string appId)
        {
            Logger.LogEntry("GetEntitlements");
            try
            {
                if (this.PkgDeploymentConfig != null)
                {
                    // An app disabled in the deployment config is blocked for every user unless
                    // that user's own config enables it.
                    bool isDisabledDepConfig = false;

                    Logger.LogMessage("Fetching  Deploy Config Disabled Apps", "GetEntitlements");
                    // A null list of disabled IDs is treated the same as an empty one.
                    var disabledApps = this.PkgDeploymentConfig.GetDisabledAppIds();
                    if (disabledApps != null)
                    {
                        isDisabledDepConfig = Array.Exists(disabledApps, a => a == appId);
                    }

                    var users = new List<string>();
                    // Each user is checked once, in the order stored in _users; a name listed
                    // twice is added twice.
                    foreach (var userName in _users)
                    {
                        PkgUserConfig pkgUserConfig;
                        // A user config exists only when AddUserConfig was called with a group
                        // equal to this user name.
                        if (this.PkgUserConfig.TryGetValue(userName, out pkgUserConfig))
                        {
                            bool isDisabledUserConfig = false;
                            bool isEnabledUserConfig = false;

                            Logger.LogMessage("Fetching User Config Disabled Apps", "GetEntitlements");
                            var disabledUsers = pkgUserConfig.GetDisabledAppIds();
                            if (disabledUsers != null)
                            {
                                isDisabledUserConfig = Array.Exists(disabledUsers, a => a == appId);
                            }

                            Logger.LogMessage("Fetching User Config Enabled Apps", "GetEntitlements");
                            var enabledApps = pkgUserConfig.GetEnabledAppIds();
                            if (enabledApps != null)
                            {
                                isEnabledUserConfig = Array.Exists(enabledApps, a => a == appId);
                            }

                            // user is added only in following 2 cases
                            // a) explicitly enabled in userconfig.xml
                            // b) not disabled in any of configurations
                            if (isEnabledUserConfig || !(isDisabledDepConfig || isDisabledUserConfig))
                            {
                                // Enabling wins over disabling. For example, if the deployment
                                // config disables app "A" and this user's config enables "A", the
                                // user is still added; if neither config enables it, any disable
                                // leaves the user out.
                                users.Add(userName);
                            }
                        }
                        else
                        {
                            // in the case that user hasn't user config and
                            // not disabled in global conf then add it
                            if (!isDisabledDepConfig)
                            {
                                // A user with no user config follows the deployment config alone.
                                users.Add(userName);
                            }
                        }
                    }
                    // An empty result is reported as null, the same as when no deployment config
                    // exists, so callers cannot tell the two cases apart.
                    return users.Any() ? users : null;
                }
                // Without a deployment config no entitlements are computed, even though the
                // package has users.
                return null;
            }
            finally
            {
                Logger.LogExit("GetEntitlements");
            }
        }

        /// <summary>
        /// Create Applications
        /// </summary>
        /// <param name="packageKey"></param>
        /// <param name="versionGuid"></param>
        /// <param name="packageVersion"></param>
        /// <param name="packageLocation"></param>
        /// <param name="appIdsAndNames"></param>
        protected void CreateApplications(string packageKey, string versionGuid, string packageVersion, string packageLocation, Dictionary<string, string> appIdsAndNames) 
        {
            Logger.LogEntry("CreateApplications");
            try
            {
                foreach (var item in appIdsAndNames)
                {
                    // Each application keeps a reference to this package so that its later data
                    // requests can call back into it.
                    AppVServerApplication app = new AppVServerApplication(item.Key, item.Value, packageLocation, packageKey, versionGuid, packageVersion, this);
                    // Add throws if an app ID is already in the map; the constructor clears the
                    // map first to avoid that.
                    this.AppIdsApplications.Add(item.Key, app);
                }
            }
            finally
            {
                Logger.LogExit("CreateApplications");
            }
        }
    }
}
