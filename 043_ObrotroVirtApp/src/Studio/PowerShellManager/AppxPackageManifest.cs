/*
 * Reads an AppX package manifest and exposes its package identity and per-application data: names,
 * versions, target paths, arguments, working directories and icons. The manifest comes either from
 * an entry inside a package archive, extracted through ZipExtractor, or from a stream the caller
 * supplies, and XmlParser does the parsing in both cases. Both constructors copy version,
 * publisher, name and properties out of the parser straight away. Icons, command-line arguments
 * and application maps are fetched from the parser on first use and cached in fields guarded by
 * flags, while the other lookups go to the parser on every call. The archive path is kept so that
 * TargetExistsInPackage and GetIcon can later read files from the same package. It is null when
 * the object is built from a stream.
 */
using Obrotro.IconConverter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Security.Principal;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
   public class AppxPackageManifest : PackageManifest
    {
        /// <summary>
        /// Path of the package archive, set only by the file constructor; TargetExistsInPackage
        /// treats a null or empty value as meaning every target exists.
        /// </summary>
        private string m_appxFileLocation;
        protected XmlParser m_xmlParser;
        /// <summary>
        /// Application id to name map; both constructors start it empty and GetApplications
        /// replaces it with the parser's result.
        /// </summary>
        private Dictionary<string, string> m_appIdAndNames;
        private Dictionary<string, string> m_packageProperties;

        private string m_packageVersion;
        private string m_packagePublisher;
        private string m_packageName;
        /// <summary>
        /// Set after the first GetIcons call, so the icon map is read only once even when the
        /// parser returned null.
        /// </summary>
        private bool m_bIconLocations;
        /// <summary>
        /// Set only when the parser returned a non-empty map; a null or empty result leaves it
        /// false, so the next GetApplications call asks the parser again.
        /// </summary>
        private bool m_bAppMappings;
        private Dictionary<string, string> m_iconLocations;
        /// <summary>
        /// Set after the first GetCmdLineArgs parser call, so the table is loaded once even if it
        /// came back null.
        /// </summary>
        private bool m_bCmdArgs;
        /// <summary>
        /// Only the file constructor starts this as an empty map; in every case GetCmdLineArgs
        /// overwrites it on first use.
        /// </summary>
        private Dictionary<string, string> m_cmdArgsTable;

        /// <summary>
        /// Same as calling the file constructor with its default manifest entry name and xml type.
        /// </summary>
        public static AppxPackageManifest GetAppxPackageManifest(String packageAppxFile)
        {
            var appxFileName = "AppxManifest.xml";
            return new AppxPackageManifest(packageAppxFile, appxFileName);
        }

        public static AppxPackageManifest GetAppxPackageManifest(Stream xmlFileStream)
        {
            return new AppxPackageManifest(xmlFileStream);
        }

        /// <summary>
        /// Starts empty, and GetApplications2 treats empty as not yet loaded, so a parser result
        /// with no applications is requested again on every call.
        /// </summary>
        private IEnumerable<ManifestApplication> m_richApplications = Enumerable.Empty<ManifestApplication>();

        /// <summary>
        /// Extracts the manifest entry named appxManifestFileName from the archive at
        /// packageAppxFile and parses it as xmlType.
        /// </summary>
        public AppxPackageManifest(String packageAppxFile, String appxManifestFileName = "AppxManifest.xml", AppVXmlType xmlType = AppVXmlType.AppxManifest)
        {          
            Logger.LogEntry();
            const string param = "packageAppxFile";
            m_cmdArgsTable = new Dictionary<string, string>();
            try
            {
                // These argument checks sit outside the inner try, so the ArgumentNullException or
                // ArgumentException thrown here reaches the caller unwrapped; only the outer
                // finally runs.
                if (packageAppxFile == null)
                {
                    Logger.LogError("Input Argument is null");                   
                    throw new ArgumentNullException(param);
                }
                if (packageAppxFile.Length == 0)
                {
                    Logger.LogError("Input Argument length is zero.");                    
                    throw new ArgumentException(param);
                }
                try
                {
                    // Kept for later reads of icons and target files from the same archive.
                    m_appxFileLocation = packageAppxFile;
                    // The extracted manifest stream is disposed at the end of this block, after
                    // all package-level values have been copied from the parser.
                    using (Stream config = ZipExtractor.Extract(m_appxFileLocation, appxManifestFileName))
                    {
                        m_xmlParser = new XmlParser(config, xmlType);
                        m_packageVersion = m_xmlParser.PackageVersion;
                        m_packagePublisher = m_xmlParser.PackagePublisher;
                        m_packageName = m_xmlParser.PackageName;
                        m_packageProperties = m_xmlParser.PackageProperties(); 
                        // Left empty here; GetApplications fills it on demand.
                        m_appIdAndNames = new Dictionary<String, String>();
                    }
                }
                catch (ArgumentNullException exception)
                {
                    Logger.LogError("Argument Exception occurred in constructor.", exception);
                    throw new ManifestException("Wrong Arguments passed ", exception);
                }
                catch (XmlException exception)
                {
                    Logger.LogError("Xml Exception occurred in constructor.", exception);
                    throw new ManifestException("Error occurred when reading the config file from .appv", exception);
                }
                catch (NullReferenceException exception)
                {
                    Logger.LogError("Null Reference Exception occurred in constructor.", exception);
                    throw new ManifestException("Null Reference Exceptionn occurred while fetching .appv", exception);
                }
                catch (Exception exception)
                {
                    Logger.LogError("Exception occurred in constructor.", exception);
                    throw;
                }
            }
            finally
            {
                // Exit is logged on every path, including the argument-check throws above.
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Parses a manifest stream the caller owns, and it is not disposed here.
        /// m_appxFileLocation stays null and m_cmdArgsTable stays null until GetCmdLineArgs runs.
        /// </summary>
        public AppxPackageManifest(Stream xmlFileStream, AppVXmlType xmlType = AppVXmlType.AppxManifest)
        {
            Logger.LogEntry();
            try
            {
                const string param = "packageAppVFile";
                // This check runs before the inner try, so a null stream raises a plain
                // ArgumentNullException and not a ManifestException; unlike the file constructor
                // there is no empty check.
                if (xmlFileStream == null)
                {
                    Logger.LogError("Input Argument is null");
                    throw new ArgumentNullException(param);
                }
                try
                {
                    m_xmlParser = new XmlParser(xmlFileStream, xmlType);
                    m_packageVersion = m_xmlParser.PackageVersion;
                    m_packagePublisher = m_xmlParser.PackagePublisher;
                    m_packageName = m_xmlParser.PackageName;
                    m_packageProperties = m_xmlParser.PackageProperties();
                    m_appIdAndNames = new Dictionary<String, String>();
                }
                catch (ArgumentNullException exception)
                {
                    Logger.LogError("Argument Exception occurred in constructor.", exception);
                    throw new ManifestException("Wrong Arguments passed.", exception);
                }
                catch (XmlException exception)
                {
                    Logger.LogError("Xml Exception occurred in constructor.", exception);
                    throw new ManifestException("Error occurred while  reading the config file from .appv", exception);
                }
                catch(NullReferenceException exception)
                {
                    Logger.LogError("Null Reference Exception occurred in constructor.", exception);
                    throw new ManifestException("Internal Exception occurred while fetching .appv", exception);
                }
                catch (Exception exception)
                {
                    Logger.LogError("Exception occurred in constructor.", exception);
                    throw;
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Copies whatever remains of input, from its current position, into a new array in 16 KB
        /// chunks until Read returns 0. The input is left open, and an already exhausted stream
        /// yields an empty array.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Reports UNC only for a path that parses as an absolute Uri with IsUnc set:
        /// \\server\share\app.ico gives true, while a relative path such as Assets\app.ico throws
        /// UriFormatException and gives false.
        /// </summary>
        static bool IsUnc(string path)
        {
            try
            {
                var uri = new Uri(path);
                return uri.IsUnc;
            }
            catch (UriFormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if a file or directory exists at the specified path.
        /// </summary>
        /// <param name="targetPath">Path to the file or directory</param>
        /// <returns>The targetPath exists in the package otherwise false.</returns>
        public bool TargetExistsInPackage(string targetPath)
        {
            // With no archive path there is nothing to look inside, so every target is reported as
            // present.
            if (string.IsNullOrEmpty(m_appxFileLocation))
            {
                return true;
            }

            // UNC targets are outside the package, so they are reported as present without a
            // lookup.
            if (IsUnc(targetPath))
            {
                return true;
            }

            // Uses the same conversion and encoding as the in-archive extraction in GetIcon, so
            // FileExists sees the entry name in the same form.
            targetPath = XmlParser.ConvertToWindowsPath(targetPath, true);
            targetPath = XmlParser.GetEncodedPath(targetPath);
            return ZipExtractor.FileExists(m_appxFileLocation, targetPath);
        }

        /// <summary>
        /// Returns raw icon bytes for appId, or null. When the manifest gives an .ico location, its
        /// bytes are returned unchanged. For another icon location, or when the .ico stream could
        /// not be obtained, the first image is extracted from the application's target file. With
        /// an empty location the same extraction runs on the target. When appId has no icon entry,
        /// the target path decides: a drive-letter path is read from the local file system, and a
        /// relative .exe path is read from the archive.
        /// </summary>
        public byte[] GetIcon(string appId)
        {
            Logger.LogEntry();
            Stream iconStream = null;
            byte[] iconData = null;
            try
            {
                bool isUnc = false;
                // The icon map is read once and reused on later calls.
                if (!m_bIconLocations)
                {
                    m_iconLocations = m_xmlParser.GetIcons();
                    m_bIconLocations = true;
                }

                // A null or empty map skips every branch, and the method ends by returning the
                // still-null iconData.
                if (m_iconLocations != null)
                {

                    if (m_iconLocations.Count != 0)
                    {
                        string strIconLocation = "";

                        if (m_iconLocations.TryGetValue(appId, out strIconLocation))
                        {
                            try
                            {
                                // A relative in-package location, and also an empty string, makes
                                // new Uri throw UriFormatException, which leaves isUnc false.
                                var uri = new Uri(strIconLocation);
                                if (uri.IsUnc)
                                {
                                    isUnc = true;
                                }
                            }
                            catch (UriFormatException)
                            {
                                isUnc = false;
                            }

                            if (!string.IsNullOrEmpty(strIconLocation))
                            {
                                if (!isUnc)
                                {
                                    Logger.LogMessage("GetIcon #1");
                                    // Local locations are converted and encoded the same way as in
                                    // TargetExistsInPackage before being read from the archive.
                                    strIconLocation = XmlParser.ConvertToWindowsPath(strIconLocation, true);
                                    strIconLocation = XmlParser.GetEncodedPath(strIconLocation);
                                    Logger.LogMessage(string.Format(CultureInfo.CurrentCulture, "Retrieving icon data from local path '{0}'", strIconLocation));
                                }
                                else
                                {
                                    Logger.LogMessage("GetIcon #2");
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data from unc path '{0}'", strIconLocation));
                                }
                                // Takes the last four characters and compares them
                                // case-sensitively: "Assets\logo.ico" yields ".ico", while
                                // "logo.ICO" or "logo.png" go to the target-file extraction below.
                                string strExtension = strIconLocation.Substring(strIconLocation.Length - 4, 4);
                                if (strExtension.Equals(".ico"))
                                {
                                    // If opening the stream throws for any reason, extraction from
                                    // the archive is retried with the same path, for UNC locations
                                    // as well; a failure in that retry goes to the outer catch.
                                    try
                                    {
                                        if (isUnc)
                                        {
                                            Logger.LogMessage("GetIcon #3");
                                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from unc path '{0}'", strIconLocation));
                                            iconStream = new FileStream(strIconLocation, FileMode.Open, FileAccess.Read);
                                        }
                                        else
                                        {
                                            Logger.LogMessage("GetIcon #4");
                                            FileLogger.TraceMessage("PkgManifest::GetIcon #4", Globals.ModuleName);
                                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from local path '{0}'", strIconLocation));
                                            iconStream = ZipExtractor.Extract(m_appxFileLocation, strIconLocation);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        Logger.LogMessage("GetIcon #5");
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from local path '{0}'", strIconLocation));
                                        iconStream = ZipExtractor.Extract(m_appxFileLocation, strIconLocation);
                                    }
                                    if (iconStream != null)
                                    {
                                        Logger.LogMessage("Getting Icon from .ico file");
                                        // The .ico bytes are returned without any parsing. The
                                        // stream is also disposed in the finally block, which for
                                        // a UNC stream comes after this Close.
                                        iconData = ReadFully(iconStream);
                                        if (isUnc)
                                        {
                                            Logger.LogMessage("GetIcon #6");
                                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Closing icon data stream from unc path '{0}'", strIconLocation));
                                            iconStream.Close();
                                        }
                                        return iconData;
                                    }
                                }
                                // Reached when the .ico stream is null or the location is not
                                // .ico; a stream is opened here for the ExtractIcon step after the
                                // if-else, which takes the first image.
                                if (iconStream == null || !strExtension.Equals(".ico"))
                                {
                                    Logger.LogMessage("iconStream is null or file type is not .ico");

                                    var targetPath = m_xmlParser.GetTargetPath(appId);
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "appiI is '{0}' and strIconLocation path is '{1}'", appId, strIconLocation));
                                    if (isUnc)
                                    {
                                        Logger.LogMessage("GetIcon #7");
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from unc path '{0}'", targetPath));
                                        iconStream = new FileStream(strIconLocation, FileMode.Open, FileAccess.Read);
                                    }
                                    else
                                    {
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from local path '{0}'", targetPath));
                                        targetPath = m_xmlParser.GetTargetPath(appId);
                                        iconStream = ZipExtractor.Extract(m_appxFileLocation, XmlParser.GetEncodedPath(targetPath));
                                        
                                    }
                                }
                            }
                            else
                            {
                                // An icon entry exists but is empty, so the icon is taken from the
                                // application's target file.
                                Logger.LogMessage("Extracting icon from .exe");

                                var targetPath = m_xmlParser.GetTargetPath(appId);
                                var iconSourceFilePath = string.Empty;
                                if (isUnc)
                                {
                                    Logger.LogMessage("GetIcon #8");
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from unc path '{0}'", targetPath));
                                    iconSourceFilePath = targetPath;
                                   
                                    iconStream = new FileStream(iconSourceFilePath, FileMode.Open){ Position =0};
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Length of stream is {0}",iconStream.Length));
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Stream supports reading = {0}",iconStream.CanRead));
                                }
                                else
                                {
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Retrieving icon data stream from local path '{0}'", targetPath));
                                    targetPath = m_xmlParser.GetTargetPath(appId);
                                    iconSourceFilePath = XmlParser.GetEncodedPath(targetPath);
                                    iconStream = ZipExtractor.Extract(m_appxFileLocation, iconSourceFilePath);
                                }
                            }
                            // Any stream opened on the branches above ends here;
                            // ExtractIcon.FromStream returns a list of images, and only the first
                            // is used, with a null or empty list giving null.
                            if (iconStream != null)
                            {
                                var imagesData = ExtractIcon.FromStream(iconStream);
                                if (imagesData != null && imagesData.Count > 0)
                                {
                                    iconData = imagesData[0];
                                    if (isUnc)
                                    {
                                        Logger.LogMessage("GetIcon #9");
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Closing icon data stream from unc path '{0}'", strIconLocation));
                                        iconStream.Close();
                                    }
                                    return iconData;
                                }
                                else
                                {
                                    if (isUnc)
                                    {
                                        Logger.LogMessage("GetIcon #10");
                                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Closing icon data stream from unc path '{0}'", strIconLocation));
                                        iconStream.Close();
                                    }
                                    return null;
                                }
                            }
                            // Reached only when no stream could be obtained; execution falls
                            // through to return the still-null iconData.
                            Logger.LogMessage("GetIcon #11");
                        }
                        else
                        {
                            Logger.LogMessage("GetIcon #12");
                            // appId has no icon entry, so the icon has to come from the target
                            // path; a null target path skips both branches and null is returned.
                            var targetPath = m_xmlParser.GetTargetPath(appId);

                            // Handling cases where icon is not defined in manifest file.
                            if (targetPath != null)
                            {
                                // For cases like Internet Explorer, target path would be "C:\Program Files\InternetExplorer\iexplore.exe"
                                if (targetPath.Substring(1, 1).Equals(":"))
                                {
                                    // A second character of ':' marks an absolute drive path,
                                    // which is read from the local file system with FromFile and
                                    // not from the archive.
                                    Logger.LogMessage("Handling cases like Internet Explorer where targetInPackage is false");
                                    var imagesData = ExtractIcon.FromFile(targetPath);
                                    if (imagesData != null && imagesData.Count > 0)
                                    {
                                        iconData = imagesData[0];
                                        return iconData;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                                // For cases where App doesn't have any shortcuts and target path is exe (XML Editor)
                                else if (targetPath.Substring(targetPath.Length - 4, 4).Equals(".exe", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Checked case-insensitively, unlike the .ico test above; any
                                    // other extension falls through and returns null. A matching
                                    // relative path is read from the archive.
                                    Logger.LogMessage("Handling cases where applications doesn't have any shortcuts like XmlEditor");
                                    var targetPathEncoded = XmlParser.GetEncodedPath(targetPath);
                                    iconStream = ZipExtractor.Extract(m_appxFileLocation, targetPathEncoded);
                                    if (iconStream != null)
                                    {
                                        var imagesData = ExtractIcon.FromStream(iconStream);
                                        if (imagesData != null && imagesData.Count > 0)
                                        {
                                            Logger.LogMessage("IconList is not null");
                                            iconData = imagesData[0];
                                            return iconData;
                                        }
                                        else
                                        {
                                            return null;
                                        }
                                    }
                                }
                            }
                        }
                    }                    
                }

            }
            catch (Exception exception)
            {
                // A DirectoryNotFoundException is logged and swallowed, and the method returns
                // iconData, which is null unless it was set before the failure; every other
                // exception is rethrown after logging.
                Logger.LogError("Exception occurred in GetIcon", exception);
                if (exception is DirectoryNotFoundException)
                {
                    // Ok to ignore it.
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                Logger.LogExit();
                // Disposes whatever stream was opened on any path, including the early returns;
                // disposing a stream that Close already closed has no further effect.
                if (iconStream != null)
                {
                    iconStream.Dispose();
                }
            }
            return iconData;
        }      

        /// <summary>
        /// Delegates on every call with no caching.
        /// </summary>
        public string getAppName(String appId)
        {
            Logger.LogEntry();
            try
            {
                return m_xmlParser.GetAppName(appId);
            }
            finally
            {
                Logger.LogExit();
            }
        }      
      
        public string GetAppVersion(String appId)
        {
            Logger.LogEntry();
            try
            {
                return m_xmlParser.GetAppVersion(appId);
            }
            finally
            {
                Logger.LogExit();
            }
        }

        public bool GetTargetInPackage(String appId)
        {
            Logger.LogEntry();
            try
            {
                return m_xmlParser.GetTargetInPackage(appId);
            }
            finally
            {
                Logger.LogExit();
            }
        }    

        /// <summary>
        /// Returns the same parser target path that GetIcon falls back to for icon extraction.
        /// </summary>
        public string GetExecutablePath(String applicationId)
        {
            Logger.LogEntry();
            try
            {
                return m_xmlParser.GetTargetPath(applicationId);
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// A null appId throws, while an empty one returns null without loading the table.
        /// Otherwise the arguments for appId are returned from the cached table, or null when the
        /// table is null or has no entry for it.
        /// </summary>
        public string GetCmdLineArgs(String appId)
        {
            Logger.LogEntry();
            try
            {
                string cmdLineArgs = null;

                if (appId == null)
                {
                    Logger.LogError("Argument Null Exception occurred in GetCmdLineArgs.");                    
                    throw new ArgumentNullException("appId", "appId cannot be null");
                }

                if (appId.Length != 0)
                {
                    // The table is loaded once; if the parser returned null, every later call
                    // returns null.
                    if (!m_bCmdArgs)
                    {
                        Logger.LogMessage("Fetching Cmd Line Args");
                        m_cmdArgsTable = m_xmlParser.GetCmdLineArgs();
                        m_bCmdArgs = true;
                    }

                    if (m_cmdArgsTable != null)
                    {
                        string cmdArgs;
                        if (m_cmdArgsTable.TryGetValue(appId, out cmdArgs))
                        {
                            cmdLineArgs = cmdArgs;
                            Logger.LogMessage(String.Format(CultureInfo.InvariantCulture, "Cmd Line is:{0}", cmdLineArgs));
                        }
                    }
                }

                return cmdLineArgs;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// A null appId throws; otherwise the parser's value is returned as is, and a null or empty
        /// result is only logged as not configured.
        /// </summary>
        public string GetWorkingDirectory(string appId)
        {
            Logger.LogEntry();
            try
            {
                if (appId == null)
                {
                    Logger.LogError("Argument Null Exception occurred in GetWorkingDirectory.");
                    throw new ArgumentNullException("appId", "appId cannot be null");
                }

                var directory = m_xmlParser.GetWorkingDirectory(appId);

                if (string.IsNullOrEmpty(directory))
                {
                    Logger.LogMessage("No working directory is configured");
                }
                else
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Working directory is '{0}'", directory));
                }

                return directory;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Returns the cached map itself, so changes made by the caller show up on later calls. A
        /// null or empty parser result returns null and is requested again next time.
        /// </summary>
        public Dictionary<String, String> GetApplications()
        {
            Logger.LogEntry();
            try
            {
                if (!m_bAppMappings)
                {
                    m_appIdAndNames = m_xmlParser.GetApplications();
                    if (m_appIdAndNames != null && m_appIdAndNames.Count != 0)
                    {
                        m_bAppMappings = true;
                    }
                }
                if (m_bAppMappings)
                {
                    return m_appIdAndNames;
                }
                return null;
            }
            catch (NullReferenceException exception)
            {
                Logger.LogError("Null Reference Exception occurred in GetApplications", exception);
                throw;
            }
            catch (XmlException exception)
            {
                Logger.LogError("Xml Exception occurred in GetApplications", exception);
                throw;
            }
           
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// To get the list of manifest applications.
        /// </summary>
        /// <returns>
        /// Collection of ManifestApplication.
        /// </returns> 
        public IEnumerable<ManifestApplication> GetApplications2()
        {
            Logger.LogEntry();
            try
            {
                if (!m_richApplications.Any())
                {
                    m_richApplications = m_xmlParser.GetApplications2();
                }
                return m_richApplications; 
            }
            catch (NullReferenceException exception)
            {
                Logger.LogError("Null Reference Exception occurred in GetApplications2", exception);
                throw;
            }
            catch (XmlException exception)
            {
                Logger.LogError("Xml Exception occurred in GetApplications2", exception);
                throw;
            }
            finally
            {
                Logger.LogExit();
            }
        }      

        /// <summary>
        /// Package-level values are captured once in the constructor and never refreshed.
        /// </summary>
        public string PackageVersion
        {
            get
            {
                return m_packageVersion;
            }
        }

        public string PackagePublisher
        {
            get
            {
                return m_packagePublisher;
            }
        }

        public string PackageName
        {
            get
            {
                return m_packageName;
            }
        }

        /// <summary>
        /// Returns the dictionary captured at construction itself, not a copy.
        /// </summary>
        public Dictionary<string, string> PackageProperties
        {
            get
            {
                return m_packageProperties;
            }
        }

        /// <summary>
        /// Text comes entirely from the parser.
        /// </summary>
        public override string ToString()
        {
            return m_xmlParser.ToString();
        }
    }
   }
