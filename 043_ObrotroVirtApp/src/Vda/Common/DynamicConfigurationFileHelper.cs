/*
 * Finds the dynamic deployment or user configuration XML for a virtual application package and
 * decides whether a cached copy should be replaced. The public lookup checks a feature flag and
 * then picks a file-system branch or a web branch; the web branch downloads the server's HTML
 * directory listing and matches anchor texts instead of listing files. When nothing sits beside
 * the package, both branches search upward for the shared mapping file and read its entries. A
 * mapping file downloaded from the web goes to the temp directory, and the reader that asked for
 * it deletes it in its finally block. All lookup members are static and share no fields.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Obrotro.VirtApp.Studio.PowerShellManager;
using HtmlAgilityPack;

namespace Obrotro.VirtApp.Vda.Common
{
    /// <summary>
    /// Only the constructor uses the PowerShellRunner base, passing on the script runner. Every
    /// other member is static and can be called without an instance.
    /// </summary>
    public class DynamicConfigurationFileHelper : PowerShellRunner
    {
        /// <summary>
        /// Creates the helper.
        /// </summary>
        /// <param name="runScript">Program object to run Powershell script</param>
        public DynamicConfigurationFileHelper(RunScript runScript)
            : base(runScript)
        {
        }

        /// <summary>
        /// Returns a local path, an absolute URL or the raw path text of a mapping entry, or null
        /// when nothing matches or the relevant feature flag is off.
        /// </summary>
        public static string GetDynamicConfigFilePathOrDefault(AppVApplication application, DynamicConfigurationFileType dynamicFileType)
        {
            // These properties go only into the log entry below; they do not affect which file is
            // chosen.
            var properties = new Dictionary<string, object>
            {
                { "ApplicationIdentifier", application.ApplicationIdentifier },
                { "PackageGuid", application.PackageGuid },
                { "VersionGuid", application.VersionGuid },
                { "SourcePath", application.SourcePath },
            };
            Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "(app={0},{1})", application.ApplicationIdentifier, dynamicFileType), true, properties, "GetDynamicConfigFilePathOrDefault");
            // Any enum value other than UserConfiguration, including unknown ones, reaches the
            // deployment branch through the shared default label.
            switch (dynamicFileType)
            {
                case DynamicConfigurationFileType.UserConfiguration:
                    if (AppVFeatureSupport.IsFeatureEnabled(AppVFeature.DynamicUserConfigurationFileSupport))
                    {
                        return GetUserConfigFilePathOrDefault(application);
                    }
                    // With the user feature disabled, the break leads to the null return below
                    // rather than trying the deployment lookup.
                    break;
                case DynamicConfigurationFileType.DeploymentConfiguration:
                default:
                    if (AppVFeatureSupport.IsFeatureEnabled(AppVFeature.DynamicDeploymentConfigurationFileSupport))
                    {
                        return GetDeploymentConfigFilePathOrDefault(application);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Retrieve the DeploymentConfig file path adjacent to a package.
        /// This path may be to a file system on a typical web site.
        /// </summary>
        /// <param name="application">the application object</param>
        private static string GetDeploymentConfigFilePathOrDefault(AppVApplication application)
        {
            // LogEntry is paired with LogExit in the finally block, so the exit is logged on every
            // return and on exceptions.
            Logger.LogEntry();
            try
            {
                if (IsWebHosted(application.SourcePath))
                {
                    return GetDeploymentConfigFileUrlOrDefault(application);
                }
                //0) Check a copy of deployment config sits in the same directory as the package.
                var adjacentConfigPath = application.SourcePath.Replace(
                    Path.GetExtension(application.SourcePath),
                    "_DeploymentConfig.xml");
                // The candidate comes from swapping the package extension for the suffix, so
                // \\srv\pkgs\Word.appv becomes \\srv\pkgs\Word_DeploymentConfig.xml.
                if (File.Exists(adjacentConfigPath))
                {
                    Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DeploymentConfig file found adjacent to package: {0}", adjacentConfigPath));
                    return adjacentConfigPath;
                }
                // The mapping file is consulted only when no adjacent file exists.
                return GetDeploymentConfigFilePathFromMappingFileOrDefault(application);
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Web counterpart of the adjacent-file check: it reads the listing of the package's folder
        /// and looks for an anchor whose text is "&lt;package&gt;_DeploymentConfig.xml", ignoring
        /// case. A WebException is logged and turned into null instead of being thrown to the
        /// caller.
        /// </summary>
        private static string GetDeploymentConfigFileUrlOrDefault(AppVApplication application)
        {
            Logger.LogEntry();
            try
            {
                var dom = GetWebDirectoryDom(application.SourcePath);

                var packageName = Path.GetFileNameWithoutExtension(application.SourcePath);
                // SingleOrDefault throws if two anchors carry the same text, rather than picking
                // one.
                var configFileNodeMatch = dom.DocumentNode.SelectNodes("//a").SingleOrDefault(a => a.InnerText.Equals(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_DeploymentConfig.xml", packageName), StringComparison.OrdinalIgnoreCase));
                if (configFileNodeMatch != null)
                {
                    Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Deployment Config file found adjacent to package: {0}", configFileNodeMatch.Attributes["href"].Value));
                    // The href is appended directly after scheme, host and port, so it must be a
                    // server-rooted path that starts with a slash.
                    return FormatConfigFileURL(application.SourcePath, configFileNodeMatch.Attributes["href"].Value);
                }
                return GetDeploymentConfigFilePathFromMappingFileOrDefault(application);
            }
            catch (WebException ex)
            {
                Logger.LogError("Could not read the configuration file Url.", ex);
                return null;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Resolves a user configuration file beside a package on the file system in a fixed order:
        /// a file naming the current user, then one naming one of the user's groups, then the
        /// generic "&lt;package&gt;_UserConfig.xml", and finally the mapping file.
        /// </summary>
        private static string GetUserConfigFilePathOrDefault(AppVApplication application)
        {
            Logger.LogEntry();
            try
            {
                if (IsWebHosted(application.SourcePath))
                {
                    return GetUserConfigFileUrlOrDefault(application);
                }
                var packageName = Path.GetFileNameWithoutExtension(application.SourcePath);
                // For Word.appv the pattern is "Word_*UserConfig*.xml", which matches both
                // Word_user1_UserConfig.xml and Word_UserConfig.xml; the narrower tests below
                // choose among them.
                var files = new DirectoryInfo(Path.GetDirectoryName(application.SourcePath)).GetFiles(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_*UserConfig*.xml", packageName));
                if (files.Any())
                {
                    // Each name is split on underscores, and a token must equal the current SID
                    // string or Environment.UserName, ignoring case. For example,
                    // Word_user1_UserConfig gives the tokens Word, user1 and UserConfig, and
                    // matches when the user name is user1.
                    var userConfigFile = files.FirstOrDefault(c => Path.GetFileNameWithoutExtension(c.Name).Split('_').Any(t => t.Equals(WindowsIdentity.GetCurrent().User.Value, StringComparison.OrdinalIgnoreCase) || t.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase)));
                    if (userConfigFile != null)
                    {
                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "user specific UserConfig file found adjacent to package: {0}", userConfigFile.FullName));
                        return userConfigFile.FullName;
                    }
                    // The groups come from a directory query, and an empty dictionary means no
                    // group-specific file can match. When several group files fit, the first group
                    // in the dictionary's enumeration order wins.
                    foreach (var group in getCurrentUserGroups())
                    {
                        // Path.GetFileName strips the domain prefix from the account, so
                        // "DOMAIN\Sales" is compared as "Sales". The SID string is also accepted
                        // as a token.
                        userConfigFile = files.FirstOrDefault(c => Path.GetFileNameWithoutExtension(c.Name).Split('_').Any(t => t.Equals(group.Key.Value, StringComparison.OrdinalIgnoreCase) || t.Equals(Path.GetFileName(group.Value.ToString()), StringComparison.OrdinalIgnoreCase)));
                        if (userConfigFile != null)
                        {
                            Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "AD group specific UserConfig file found adjacent to package: {0}", userConfigFile.FullName));
                            return userConfigFile.FullName;
                        }
                    }

                    // Unlike the earlier tests, this uses string.Equals without a comparison
                    // argument, so the generic name must match exactly in case.
                    userConfigFile = files.FirstOrDefault(c => c.Name.Equals(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_UserConfig.xml", packageName)));
                    if (userConfigFile != null)
                    {
                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Generic UserConfig file found adjacent to package: {0}", userConfigFile.FullName));
                        return userConfigFile.FullName;
                    }
                }
                // Reached both when no file fits the pattern and when files exist but none
                // qualifies.
                return GetUserConfigFilePathFromMappingFileOrDefault(application);
            }
            finally
            {
                Logger.LogMessage("Exit Method");
            }
        }

        /// <summary>
        /// Web counterpart of the file-system user lookup, with the same precedence. Candidates are
        /// anchors whose text starts with the package name, contains "UserConfig" (case-sensitive)
        /// and has an .xml extension.
        /// </summary>
        private static string GetUserConfigFileUrlOrDefault(AppVApplication application)
        {
            Logger.LogEntry();
            try
            {
                var dom = GetWebDirectoryDom(application.SourcePath);

                var packageName = Path.GetFileNameWithoutExtension(application.SourcePath);
                // Where is lazy, so each Any and FirstOrDefault below scans the anchors again.
                var userConfigFiles = dom.DocumentNode.SelectNodes("//a").Where(a => a.InnerText.StartsWith(packageName, StringComparison.OrdinalIgnoreCase) && a.InnerText.Contains("UserConfig") && Path.GetExtension(a.InnerText).Equals(".xml", StringComparison.OrdinalIgnoreCase));
                if (userConfigFiles.Any())
                {
                    var userConfigFile = userConfigFiles.FirstOrDefault(c => Path.GetFileNameWithoutExtension(c.InnerText).Split('_').Any(t => t.Equals(WindowsIdentity.GetCurrent().User.Value, StringComparison.OrdinalIgnoreCase) || t.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase)));
                    if (userConfigFile != null)
                    {
                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "user specific UserConfig file found adjacent to package: {0}", userConfigFile.Attributes["href"].Value));
                        return FormatConfigFileURL(application.SourcePath, userConfigFile.Attributes["href"].Value);
                    }
                    foreach (var group in getCurrentUserGroups())
                    {
                        userConfigFile = userConfigFiles.FirstOrDefault(c => Path.GetFileNameWithoutExtension(c.InnerText).Split('_').Any(t => t.Equals(group.Key.Value, StringComparison.OrdinalIgnoreCase) || t.Equals(Path.GetFileName(group.Value.ToString()), StringComparison.OrdinalIgnoreCase)));
                        if (userConfigFile != null)
                        {
                            Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "AD group specific UserConfig file found adjacent to package: {0}", userConfigFile.Attributes["href"].Value));
                            return FormatConfigFileURL(application.SourcePath, userConfigFile.Attributes["href"].Value);
                        }
                    }

                    // The generic name is compared case-sensitively here as well.
                    userConfigFile = userConfigFiles.FirstOrDefault(c => c.InnerText.Equals(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_UserConfig.xml", packageName)));
                    if (userConfigFile != null)
                    {
                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Generic UserConfig file found adjacent to package: {0}", userConfigFile.Attributes["href"].Value));
                        return FormatConfigFileURL(application.SourcePath, userConfigFile.Attributes["href"].Value);
                    }
                }
                return GetUserConfigFilePathFromMappingFileOrDefault(application);
            }
            catch (WebException ex)
            {
                Logger.LogError("Could not read the configuration file Url.", ex);
                return null;
            }
            finally
            {
                Logger.LogMessage("Exit Method");
            }
        }

        private static string FormatConfigFileURL(string sourceUrl, string configFileUrl)
        {
            var packageUri = new Uri(sourceUrl);
            string baseUrl = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}://{1}:{2}", packageUri.Scheme, packageUri.Host, packageUri.Port);
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", baseUrl, configFileUrl);
        }

        /// <summary>
        /// Scans the mapping file in order and returns the Path of the first entry whose package
        /// GUID matches and which names a user or group. Within an entry the tests run in this
        /// order: user SID, user name, group SID, group name. The path text is returned without
        /// checking that it exists.
        /// </summary>
        private static string GetUserConfigFilePathFromMappingFileOrDefault(AppVApplication application)
        {
            Logger.LogEntry();
            // Declared outside the try so that the finally block can see a downloaded copy and
            // delete it.
            FileInfo mappingFile = null;
            try
            {
                // Removing the file name leaves the folder with its trailing separator, so
                // \\srv\pkgs\Word.appv becomes \\srv\pkgs\.
                var packageDiectoryPath = application.SourcePath.Replace(Path.GetFileName(application.SourcePath), string.Empty);
                mappingFile = GetDynamicConfigMappingFileOrDefault(packageDiectoryPath);

                if (mappingFile != null)
                {
                    var matchCollection = ReadDynamicConfigMappingFileEntries(mappingFile);

                    for (int i = 0; i < matchCollection.Count; i++)
                    {
                        var packageGuid = matchCollection[i].Groups["PackageGuid"].Success ? matchCollection[i].Groups["PackageGuid"].Value.Trim() : null;
                        // Trim matters here. For a line like "<guid> : path", the Name group can
                        // succeed on the single space before the colon; trimming turns it into an
                        // empty string, so the entry counts as having no name.
                        var name = matchCollection[i].Groups["Name"].Success ? matchCollection[i].Groups["Name"].Value.Trim() : null;
                        var sid = matchCollection[i].Groups["Sid"].Success ? matchCollection[i].Groups["Sid"].Value.Trim() : null;
                        var path = matchCollection[i].Groups["Path"].Success ? matchCollection[i].Groups["Path"].Value.Trim() : null;

                        // Both sides are parsed as Guid values, so hyphens and letter case in the
                        // file do not affect the comparison.
                        if (string.IsNullOrEmpty(packageGuid) || !new Guid(packageGuid).Equals(new Guid(application.PackageGuid)))
                        {
                            continue;
                        }

                        // Entries with neither a name nor a SID are deployment entries and are
                        // left to the deployment reader.
                        if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(sid))
                        {
                            continue;
                        }
                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Found suitable entry to use:'{0}' as it matches the package guid '{1}'", matchCollection[i].Value, application.PackageGuid));

                        // A SID on the entry is first compared with the user's own SID before any
                        // group lookup.
                        if (!string.IsNullOrEmpty(sid) && sid.Equals(WindowsIdentity.GetCurrent().User.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The current user successfully matched user sid: {0} using path: {1}", sid, path));
                            return path;
                        }

                        if (!string.IsNullOrEmpty(name) && name.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The current user successfully matched username: {0} using path: {1}", name, path));
                            return path;
                        }

                        if (!string.IsNullOrEmpty(sid))
                        {
                            // The directory is queried again for each entry that reaches this
                            // point, so a long mapping file can cause many group lookups.
                            var groups = getCurrentUserGroups();
                            // SecurityIdentifier.ToString yields the "S-1-5-…" string form that
                            // mapping entries use.
                            var sids = groups.Keys.Select(k => k.ToString());
                            if (sids.Any(s => sid.Equals(s, StringComparison.OrdinalIgnoreCase)))
                            {
                                Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The current user successfully matched group sid: {0} using path: {1}", sid, path));
                                return path;
                            }
                        }

                        if (!string.IsNullOrEmpty(name))
                        {
                            var groups = getCurrentUserGroups();
                            // The greedy pattern keeps only the text after the last backslash, so
                            // "DOMAIN\Sales" becomes "Sales"; names without a backslash do not
                            // match and pass through unchanged.
                            var names = groups.Values.Select(v => Regex.Replace(v.ToString(), @".*\\(.*)", "$1"));
                            if (names.Any(n => name.Equals(n, StringComparison.OrdinalIgnoreCase)))
                            {
                                Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "The current user successfully matched group name: {0} using path: {1}", name, path));
                                return path;
                            }
                        }
                    }
                }
                Logger.LogMessage("No matching user configuration mapping was found");
                return null;
            }
            finally
            {
                // Only a downloaded copy lives in the temp directory, so only that copy is
                // deleted; a mapping file found on the file system is left alone. The comparison
                // ignores a trailing separator on either path.
                if (mappingFile != null && mappingFile.Directory.FullName.TrimEnd(Path.DirectorySeparatorChar).Equals(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        mappingFile.Delete();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(string.Format(System.Globalization.CultureInfo.InvariantCulture, "An exeption was ignored whilst deleting temporary file:'{0}'.", mappingFile.FullName), ex);
                    }
                }
                // The temp-file check above leaves a mapping file on a share untouched and deletes
                // only a downloaded copy.
                Logger.LogExit("Exit Method");
            }
        }

        /// <summary>
        /// Returns the Path of the first entry with the package's GUID and neither a name nor a
        /// SID. Together with the user reader, this splits the entries of one mapping file between
        /// the two configuration kinds.
        /// </summary>
        private static string GetDeploymentConfigFilePathFromMappingFileOrDefault(AppVApplication application)
        {
            Logger.LogEntry("Entering Method");
            FileInfo mappingFile = null;
            try
            {
                var packageDiectoryPath = application.SourcePath.Replace(Path.GetFileName(application.SourcePath), string.Empty);
                mappingFile = GetDynamicConfigMappingFileOrDefault(packageDiectoryPath);

                if (mappingFile != null)
                {
                    var matchCollection = ReadDynamicConfigMappingFileEntries(mappingFile);

                    for (int i = 0; i < matchCollection.Count; i++)
                    {
                        var packageGuid = matchCollection[i].Groups["PackageGuid"].Success ? matchCollection[i].Groups["PackageGuid"].Value.Trim() : null;
                        var name = matchCollection[i].Groups["Name"].Success ? matchCollection[i].Groups["Name"].Value.Trim() : null;
                        var sid = matchCollection[i].Groups["Sid"].Success ? matchCollection[i].Groups["Sid"].Value.Trim() : null;
                        var path = matchCollection[i].Groups["Path"].Success ? matchCollection[i].Groups["Path"].Value.Trim() : null;

                        if (string.IsNullOrEmpty(packageGuid) || !new Guid(packageGuid).Equals(new Guid(application.PackageGuid)))
                        {
                            continue;
                        }

                        // This is the inverse of the user reader's filter: any entry naming a user
                        // or group is skipped here.
                        if (!(string.IsNullOrEmpty(name) && string.IsNullOrEmpty(sid)))
                        {
                            continue;
                        }

                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Found suitable entry to use:'{0}' as it matches the package guid '{1}'", matchCollection[i].Value, application.PackageGuid));
                        // Path can be an empty string when nothing follows the colon, because its
                        // pattern accepts zero characters.
                        return path;
                    }
                }
                Logger.LogMessage("No matching user configuration mapping was found");
                return null;
            }
            finally
            {
                // Same rule as in the user reader: only a copy in the temp directory is deleted.
                if (mappingFile != null && mappingFile.Directory.FullName.TrimEnd(Path.DirectorySeparatorChar).Equals(Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        mappingFile.Delete();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(string.Format(System.Globalization.CultureInfo.InvariantCulture, "An exeption was ignored whilst deleting temporary file:'{0}'.", mappingFile.FullName), ex);
                    }
                }
                Logger.LogExit();
            }
        }

        /// <summary>
        /// For a local or UNC folder, checks the folder and then each ancestor for
        /// ctxAppVDynamicConfigurations.cfg. For D:\pkgs\office\ it tries D:\pkgs\office, then
        /// D:\pkgs, then D:\, and returns the first file that exists.
        /// </summary>
        private static FileInfo GetDynamicConfigMappingFileOrDefault(string packageDiectoryPath)
        {
            Logger.LogEntry();
            try
            {
                if (IsWebHosted(packageDiectoryPath))
                {
                    return GetDynamicConfigMappingFileFromUrlOrDefault(packageDiectoryPath);
                }

                var mappingFile = new FileInfo(Path.Combine(packageDiectoryPath, "ctxAppVDynamicConfigurations.cfg"));
                var parentDirectory = new DirectoryInfo(packageDiectoryPath);
                do
                {
                    mappingFile = new FileInfo(Path.Combine(parentDirectory.FullName, "ctxAppVDynamicConfigurations.cfg"));
                    if (mappingFile.Exists)
                    {
                        Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Found DynamicConfiguration mapping file: {0}", mappingFile.FullName));
                        return mappingFile;
                    }
                    // Parent is null at the root, which ends the loop.
                    parentDirectory = parentDirectory.Parent;
                } while (parentDirectory != null);
                Logger.LogMessage("No DynamicConfiguration mapping file was found");
                return null;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Web counterpart of the upward search. It reads a listing, downloads the mapping file to
        /// a new temp file if it is listed, and otherwise follows the "[To Parent Directory]"
        /// anchor by recursing. The recursion stops at a listing without that anchor. A
        /// WebException at any level yields null.
        /// </summary>
        private static FileInfo GetDynamicConfigMappingFileFromUrlOrDefault(string packageDirectoryUrl)
        {
            Logger.LogEntry();
            try
            {
                var dom = GetWebDirectoryDom(packageDirectoryUrl);
                var htmlAnchorTags = dom.DocumentNode.SelectNodes("//a");
                // HtmlAgilityPack's SelectNodes returns null rather than an empty collection when
                // nothing matches, hence this check.
                if (htmlAnchorTags == null)
                {
                    return null;
                }

                var mappingFileNode = htmlAnchorTags.FirstOrDefault(a => a.InnerText.Equals("ctxAppVDynamicConfigurations.cfg", StringComparison.OrdinalIgnoreCase));
                if (mappingFileNode != null)
                {
                    // GetTempFileName creates an empty file in the temp directory; the mapping
                    // readers' finally blocks recognise that directory and delete the file after
                    // use.
                    var tempFile = Path.GetTempFileName();
                    Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DynamicConfiguration mapping file found at: {0}", mappingFileNode.Attributes["href"].Value));
                    using (var webClient = new WebClient())
                    {
                        webClient.DownloadFile(FormatConfigFileURL(packageDirectoryUrl, mappingFileNode.Attributes["href"].Value), tempFile);
                    }
                    return new FileInfo(tempFile);
                }

                var parentDirectoryNode = htmlAnchorTags.FirstOrDefault(a => a.InnerText.Equals("[To Parent Directory]", StringComparison.OrdinalIgnoreCase));
                if (parentDirectoryNode != null)
                {
                    // The parent href is made absolute and, having no extension, is used by
                    // GetWebDirectoryDom as a folder URL without trimming.
                    return GetDynamicConfigMappingFileFromUrlOrDefault(FormatConfigFileURL(packageDirectoryUrl, parentDirectoryNode.Attributes["href"].Value));
                }
                Logger.LogMessage("No DynamicConfiguration mapping file was found");
                return null;
            }
            catch (WebException ex)
            {
                Logger.LogError("Could not read the mapping file Url.", ex);
                return null;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Reads the whole mapping file and returns one match per entry. Each entry holds a GUID
        /// (32 hex digits with optional hyphens), an optional underscore, an optional Name (word
        /// characters around one whitespace), an optional Sid, a colon and a Path running to the
        /// end of the line. Because '.' also matches '\r', a CRLF file leaves a trailing '\r' in
        /// Path, which the callers' Trim removes.
        /// </summary>
        private static MatchCollection ReadDynamicConfigMappingFileEntries(FileInfo mappingFile)
        {
            Logger.LogMessage("Entering Method");
            try
            {
                var mappingFileContents = string.Empty;

                using (var sr = mappingFile.OpenText())
                {
                    mappingFileContents = sr.ReadToEnd();
                }

                // Sid has an empty alternative, so the group can succeed with an empty value; the
                // callers' IsNullOrEmpty checks treat that like a missing SID. A filled Sid looks
                // like S-1-5-21-100-200-300-1001.
                Regex rx = new Regex(@"(?<PackageGuid>[0-9A-Fa-f]{8}[-]?(?:[0-9A-Fa-f]{4}[-]?){3}[0-9A-Fa-f]{12})_?(?<Name>\w*[\s]\w*)?(?<Sid>|S-\d-\d+-(\d+-){1,14}\d+)?\s*:\s*(?<Path>.*)");

                var matchCollection = rx.Matches(mappingFileContents);
                Logger.LogMessage(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Entries found in mapping file: {0}", matchCollection.Count));
                return matchCollection;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Collects the current user's groups as SID-to-account pairs by searching the directory
        /// for the user object by sAMAccountName and reading its tokenGroups attribute. Any
        /// exception is logged and returns the pairs gathered so far, possibly none, so callers see
        /// "no group matched" rather than an error.
        /// </summary>
        private static Dictionary<SecurityIdentifier, NTAccount> getCurrentUserGroups()
        {
            var groupCollection = new Dictionary<SecurityIdentifier, NTAccount>();
            try
            {
                Logger.LogEntry();
                var userEntry = new DirectorySearcher
                {
                    Filter = string.Format(System.Globalization.CultureInfo.CurrentCulture, "(&(objectClass=user)(sAMAccountName={0}))", EscapeLdapFilterValue(Environment.UserName))
                };
                using (var searcher = userEntry)
                {
                    var userResult = searcher.FindOne();
                    var directoryEntry = userResult.GetDirectoryEntry();
                    // tokenGroups is a constructed attribute that the directory returns only when
                    // requested explicitly, so the cache is refreshed for it before reading.
                    directoryEntry.RefreshCache(new string[] { "tokenGroups" });

                    for (int i = 0; i < directoryEntry.Properties["tokenGroups"].Count; i++)
                    {
                        // Each value is a binary SID, read from offset 0.
                        var sid = new SecurityIdentifier((byte[])directoryEntry.Properties["tokenGroups"][i], 0);

                        try
                        {
                            NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));
                            // A SID that cannot be translated, or a duplicate key, throws here and
                            // is logged and skipped without ending the loop.
                            groupCollection.Add(sid, account);
                        }
                        catch (Exception ex) // ignore trivial connection errors
                        {
                            Logger.LogError("An exception was caught and ignored", ex);
                        }
                    }

                    return groupCollection;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to enumerae User Groups", ex);
                return groupCollection;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Escapes the characters that have meaning in an LDAP filter as a backslash and two hex
        /// digits, so "a(b)*" becomes "a\28b\29\2a". Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var escaped = new System.Text.StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Decides whether the cached file should be replaced and hands back the replacement
        /// through candidate. If no cached file exists, the candidate is fetched and true is
        /// returned without comparing. For a web candidate, the date text in the listing is
        /// compared and the file is downloaded only if it is newer. Otherwise the two files'
        /// timestamps are compared by the private overload.
        /// </summary>
        public static bool ConfigNeedsUpdating(FileSystemInfo existing, string candidateFilePath, out FileSystemInfo candidate)
        {
            try
            {
                Logger.LogEntry();
                candidate = null;
                // An empty candidate path leaves candidate null, so the overload returns true when
                // the cached file still exists and false when it does not.
                if (!string.IsNullOrEmpty(candidateFilePath))
                {
                    if (existing == null || !existing.Exists)
                    {
                        candidate = FetchConfigFileOrDefault(candidateFilePath);
                        return true;
                    }
                    if (IsWebHosted(candidateFilePath))
                    {
                        try
                        {
                            var dom = GetWebDirectoryDom(candidateFilePath);
                            var configFileNode = dom.DocumentNode.SelectNodes("//a").SingleOrDefault(a => a.InnerText.Equals(Path.GetFileName(candidateFilePath), StringComparison.OrdinalIgnoreCase));
                            if (configFileNode != null)
                            {
                                // The text node before the anchor holds the listing's date, time
                                // and size columns. The loop cuts one character at a time from the
                                // end until TryParse succeeds, which drops the trailing size. If
                                // no prefix parses, TryParse leaves DateTime.MinValue, and the
                                // cached file is never considered older.
                                var stringDate = configFileNode.PreviousSibling.InnerText;
                                var candidateLastWriteTime = DateTime.MinValue;
                                for (int i = stringDate.Length; i > 0; --i)
                                {
                                    if (DateTime.TryParse(stringDate.Substring(0, i), out candidateLastWriteTime))
                                    {
                                        break;
                                    }
                                }
                                // The listing time is parsed as local time and converted to UTC
                                // before being compared with the cached file's UTC timestamp.
                                if (existing.LastWriteTimeUtc < candidateLastWriteTime.ToUniversalTime())
                                {
                                    candidate = DownloadConfigFile(new Uri(candidateFilePath));
                                    return true;
                                }
                                return false;
                            }
                        }
                        catch (WebException ex)
                        {
                            Logger.LogError("Could not read the mapping file Url.", ex);
                            return false;
                        }
                    }
                    candidate = new FileInfo(candidateFilePath);
                }
                return ConfigNeedsUpdating(existing, candidate);
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Returns null for an empty path, a downloaded temp copy for an http or https URL, and
        /// otherwise a FileInfo without checking that the file exists.
        /// </summary>
        public static FileSystemInfo FetchConfigFileOrDefault(string configFilePath)
        {
            if (string.IsNullOrEmpty(configFilePath))
            {
                return null;
            }

            var uri = new Uri(configFilePath);
            if (IsWebHosted(configFilePath))
            {
                return DownloadConfigFile(uri);
            }
            return new FileInfo(configFilePath);
        }

        /// <summary>
        /// Downloads to a new temp file that the caller then owns; a WebException from the download
        /// is not caught here.
        /// </summary>
        private static FileSystemInfo DownloadConfigFile(Uri configFileUri)
        {
            var tempFilePath = Path.GetTempFileName();
            using (var webClient = new WebClient())
            {
                webClient.DownloadFile(configFileUri, tempFilePath);
            }
            return new FileInfo(tempFilePath);
        }

        /// <summary>
        /// Only http and https count as web-hosted; file paths and any other scheme take the
        /// file-system branches.
        /// </summary>
        private static bool IsWebHosted(string configFilePath)
        {
            var uri = new Uri(configFilePath);
            if ((uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase) || uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Files that no longer exist are treated as absent. Both absent gives false; exactly one
        /// present gives true; both present gives true only when the cached file is strictly older,
        /// so 10:00 against 10:05 gives true and equal times give false.
        /// </summary>
        private static bool ConfigNeedsUpdating(FileSystemInfo existing, FileSystemInfo candidate)
        {
            if (existing != null && !existing.Exists)
            {
                existing = null;
            }
            if (candidate != null && !candidate.Exists)
            {
                candidate = null;
            }
            if ((existing ?? candidate) == null)
            {
                return false;
            }
            if ((existing == null) ^ (candidate == null))
            {
                return true;
            }
            if (existing.LastWriteTimeUtc < candidate.LastWriteTimeUtc)
            {
                return true;
            }
            return false;
        }

        private static HtmlDocument GetWebDirectoryDom(string url)
        {
            var webDirectoryUrl = string.Empty;

            if (Path.HasExtension(url))
            {
                var packagename = Path.GetFileName(url);
                webDirectoryUrl = url.Replace(packagename, string.Empty);
            }
            else
            {
                webDirectoryUrl = url;
            }
            byte[] fileBytes = null;
            using (var webClient = new WebClient())
            {
                fileBytes = webClient.DownloadData(webDirectoryUrl);
            }
            // Decoding as ASCII turns every byte above 127 into '?', so anchor texts with
            // non-ASCII characters do not match the names compared against them.
            var content = System.Text.Encoding.ASCII.GetString(fileBytes);

            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            return doc;
        }
    }
}
