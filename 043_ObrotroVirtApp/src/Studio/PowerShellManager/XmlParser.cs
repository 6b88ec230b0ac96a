/*
 * Reads one XML document that describes a virtualized application package and answers queries
 * about its applications, shortcuts, icons, file type associations, enablement and identity. The
 * document is an AppV package manifest, a deployment configuration, a user configuration or an
 * Appx manifest. The constructor loads the whole stream once and unwraps a document stored as the
 * text of a root "string" element. It then picks the namespaces for the chosen AppVXmlType and
 * caches the Package, Identity or UserConfiguration element that the instance queries start from.
 * Each query first checks m_xmlType, returning null, an empty collection or true when the document
 * kind does not carry the data; most queries turn NullReferenceException and XmlException from
 * absent elements into such a result. Shortcut queries that see several shortcuts for one
 * application settle on one through PriorityFinder, and the two static path helpers need no parsed
 * document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Obrotro.VirtApp.Vda.Common;
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
  /// <summary>
  /// Holds one parsed document that is not re-read after construction; queries recompute their
  /// intermediate elements on every call, so after the constructor returns they can be called in
  /// any order.
  /// </summary>
  public class XmlParser
  {
    /// <summary>
    /// Kept from the constructor, but disposing the StreamReader that wraps it also closes it, so
    /// it is not read again.
    /// </summary>
    private Stream m_stream;
    /// <summary>
    /// Chooses the namespace set and cached elements in the constructor and decides which queries
    /// return data.
    /// </summary>
    private AppVXmlType m_xmlType;
    private XDocument m_xDoc;
    /// <summary>
    /// Default namespace of the document kind; for DeploymentConfig and UserConfig it is the only
    /// namespace used.
    /// </summary>
    private XNamespace m_xmlns;
    /// <summary>
    /// For AppVManifest this ends up as whichever of the three tried schemas carried VersionId and
    /// PackageId.
    /// </summary>
    private XNamespace m_xmlns_appv;
    /// <summary>
    /// Set only for AppxManifest; uap is needed because Appx VisualElements live in a separate
    /// namespace from Applications.
    /// </summary>
    private XNamespace m_xmlns_appx;
    private XNamespace m_xmlns_appx_uap;
    /// <summary>
    /// Set only for AppVManifest and AppxManifest, so queries on configuration documents must not
    /// read it.
    /// </summary>
    private XElement m_xElPackage;
    private XElement m_xElIdentity;
    /// <summary>
    /// Overwritten by several queries with the Applications element, and by GetShortcuts with the
    /// Extensions element; its value between calls carries no meaning.
    /// </summary>
    private XElement m_xElApplications;

    /// <summary>
    /// VersionId and PackageId are found only for AppVManifest, Publisher and Name only for
    /// AppxManifest, and Version for both.
    /// </summary>
    private XAttribute m_packageVersionId;
    private XAttribute m_PackageVersion;
    private XAttribute m_packageId;

    private XAttribute m_packageName;
    private XAttribute m_packagePublisher;

    /// <summary>
    /// Cached only for DeploymentConfig.
    /// </summary>
    private XElement m_xElDeploymentConfiguration;
    /// <summary>
    /// Cached for DeploymentConfig and UserConfig and checked non-null in the constructor for both.
    /// </summary>
    private XElement m_xElUserConfiguration;
    /// <summary>
    /// Subsystems, FileTypeAssociations and Shortcuts are filled in by the queries that walk to
    /// them, not by the constructor.
    /// </summary>
    private XElement m_xElSubsystems;
    private XElement m_xElFileTypeAssociations;
    private XElement m_xElShortcuts;

    /// <summary>
    /// Parses the stream eagerly and validates the kind-specific data; for each of the four handled
    /// kinds, a constructed instance has the identity attributes or UserConfiguration element that
    /// kind needs, and any failure is logged and rethrown.
    /// </summary>
    public XmlParser(Stream stream, AppVXmlType xmlType)
    {
      
      Logger.LogEntry(".ctor");
      try
      {
        // Checked before anything is logged or read, so a null stream leaves no partial state.
        if (stream == null)
        {
          Logger.LogError("null stream was passed to the constructor.");
          throw new ArgumentNullException("stream", "Stream must be non-null");
        }

        m_stream = stream;
        m_xmlType = xmlType;
        // Disposing the reader at the end of this block also closes the caller's stream.
        using (var sr = new StreamReader(m_stream))
        {
          m_xDoc = XDocument.Load(sr);
          // A root element named string, compared ignoring case, carries the real XML as escaped
          // text; its Value is parsed again so all later code sees the inner document.
          if (m_xDoc.Root.Name.LocalName.Equals("string", StringComparison.OrdinalIgnoreCase))
          {
            m_xDoc = XDocument.Parse(m_xDoc.Root.Value);
          }
          Logger.LogMessage("Parsing userConfig file");
          switch (xmlType)
          {
            case AppVXmlType.AppVManifest:
              m_xmlns = (XNamespace)"http://schemas.microsoft.com/appx/2010/manifest";
              m_xmlns_appv = (XNamespace)"http://schemas.microsoft.com/appv/2010/manifest";
              // A document without Package or Identity makes these lookups throw
              // NullReferenceException, which the handler below logs and rethrows.
              m_xElPackage = m_xDoc.Element(m_xmlns + "Package");
              m_xElIdentity = m_xElPackage.Element(m_xmlns + "Identity");
              // The 2010 AppV namespace is tried first; if VersionId, Version or PackageId is
              // missing, the 2013 and then the 2014 namespace are tried, and the manifest is
              // rejected only when all three fail.
              m_packageVersionId = m_xElIdentity.Attribute(m_xmlns_appv + "VersionId");
              // Version is unqualified, so re-reading it in the fallbacks returns the same
              // attribute; only the namespaced VersionId and PackageId can change between tries.
              m_PackageVersion = m_xElIdentity.Attribute("Version");
              m_packageId = m_xElIdentity.Attribute(m_xmlns_appv + "PackageId");
              if (!(m_packageVersionId != null && m_PackageVersion != null && m_packageId != null))
              { 
                m_xmlns_appv = (XNamespace)"http://schemas.microsoft.com/appv/2013/manifest";
                m_packageVersionId = m_xElIdentity.Attribute(m_xmlns_appv + "VersionId");
                m_PackageVersion = m_xElIdentity.Attribute("Version");
                m_packageId = m_xElIdentity.Attribute(m_xmlns_appv + "PackageId");
                if (!(m_packageVersionId != null && m_PackageVersion != null && m_packageId != null))
                {
                  m_xmlns_appv = (XNamespace)"http://schemas.microsoft.com/appv/2014/manifest";
                  m_packageVersionId = m_xElIdentity.Attribute(m_xmlns_appv + "VersionId");
                  m_PackageVersion = m_xElIdentity.Attribute("Version");
                  m_packageId = m_xElIdentity.Attribute(m_xmlns_appv + "PackageId");
                  if (!(m_packageVersionId != null && m_PackageVersion != null && m_packageId != null))
                  { 
                    Logger.LogMessage("versionId, version or packageId is null");
                    throw new ArgumentException("Invalid AppX Manifest");
                  }
                  Logger.LogMessage("Fall back logic succeeded");
                }
              }
              break;
            case AppVXmlType.DeploymentConfig:
              m_xmlns = (XNamespace)"http://schemas.microsoft.com/appv/2010/deploymentconfiguration";
              // A missing DeploymentConfiguration root throws NullReferenceException on the next
              // line, while a missing UserConfiguration child is reported as ArgumentException.
              m_xElDeploymentConfiguration = m_xDoc.Element(m_xmlns + "DeploymentConfiguration");
              m_xElUserConfiguration = m_xElDeploymentConfiguration.Element(m_xmlns + "UserConfiguration");
              if (m_xElUserConfiguration == null)
              {
                Logger.LogError("userConfiguration is null");
                throw new ArgumentException("Invalid Deployment Config XML");
              }
              break;
            case AppVXmlType.UserConfig:
              m_xmlns = (XNamespace)"http://schemas.microsoft.com/appv/2010/userconfiguration";
              // Both namespaces are equal here, so lookups through either field resolve the same
              // elements for user configurations.
              m_xmlns_appv = (XNamespace)"http://schemas.microsoft.com/appv/2010/userconfiguration";
              m_xElUserConfiguration = m_xDoc.Element(m_xmlns + "UserConfiguration");
              if (m_xElUserConfiguration == null)
              {
                Logger.LogError("userConfiguration is null");
                throw new ArgumentException("Invalid User Config XML");
              }
              break;

            case AppVXmlType.AppxManifest:
              // Appx manifests are validated on Version, Publisher and Name instead of the AppV
              // GUIDs, so PackageGuid and PackageVersionGuid stay null for this kind.
              m_xmlns = (XNamespace)"http://schemas.microsoft.com/appx/manifest/foundation/windows10";
              m_xmlns_appx = (XNamespace)"http://schemas.microsoft.com/appx/manifest/foundation/windows10";             
              m_xmlns_appx_uap = (XNamespace)"http://schemas.microsoft.com/appx/manifest/uap/windows10";            
              m_xElPackage = m_xDoc.Element(m_xmlns + "Package");
              m_xElIdentity = m_xElPackage.Element(m_xmlns + "Identity");
              m_PackageVersion = m_xElIdentity.Attribute("Version");
              m_packagePublisher = m_xElIdentity.Attribute("Publisher");
              m_packageName = m_xElIdentity.Attribute("Name");

              if (!(m_PackageVersion != null && m_packagePublisher != null && m_packageName != null))
              {
                Logger.LogMessage("versionId, version or packageId is null");
                throw new ArgumentException("Invalid AppX Manifest");
              }
              break;
          }
        }

      }
      catch (NullReferenceException nullEx)
      {
        // Both handlers only log and rethrow, so callers still receive the original exception
        // type.
        Logger.LogError("Null Reference Exception occurred in the constructor.", nullEx);
        throw;
      }
      catch (Exception ex)
      {
        Logger.LogError("Exception occurred in the constructor.", ex);
        throw;
      }
      finally
      {
        Logger.LogExit(".ctor");
      }
    }



    /// <summary>
    /// Turns a backslash-separated path into a forward-slash path with each segment escaped by
    /// Uri.EscapeDataString, e.g. "Program Files\App" gives "Program%20Files/App"; null gives an
    /// empty string.
    /// </summary>
    public static string GetEncodedPath(string root)
    {
      Logger.LogEntry();
      try
      {
        var encodedPath = new StringBuilder();
        if (root != null)
        {
          var dirs = root.Split('\\');
          foreach (var dir in dirs)
          {
            // Every segment, including the first, is prefixed with a slash, and empty segments
            // from doubled or trailing backslashes stay as empty text between slashes.
            encodedPath.Append('/').Append(Uri.EscapeDataString(dir));
          }
          // Drops the slash added before the first segment; an empty root still splits into one
          // empty segment, so the builder holds at least that slash here and "" comes out.
          encodedPath.Remove(0, 1);
        }
        return encodedPath.ToString();
      }
      finally
      {
        Logger.LogExit();
      }
    }



    /// <summary>
    /// Resolves a virtual path of the form [{Token}]rest into a real path. Outside the package,
    /// known tokens map to local system folders; inside it, the token becomes a Vfs subfolder under
    /// Root. AppVPackageRoot maps to Root itself.
    /// </summary>
    public static string ConvertToWindowsPath(string virtualPath, bool targetInPackage)
    {
      Logger.LogEntry();

      try
      {
        // Starts with the relative prefix Root; the system-folder branches clear it with Length =
        // 0 before appending an absolute folder.
        var windowsPath = new StringBuilder("Root");
       // Group 2 is the token between the braces and group 3 the remainder, e.g.
       // "[{ProgramFilesX86}]\App\a.exe" gives "ProgramFilesX86" and "\App\a.exe".
       string parse = @"^(\[{([^}]*)}\])(.*)";
        var regexObj = new Regex(parse);
        var matchResults = regexObj.Match(virtualPath);

        if (!matchResults.Success)
        {
          // A path without a bracketed token is treated as an ordinary path, so only its %VAR%
          // references are expanded and no Root prefix is added.
          return Environment.ExpandEnvironmentVariables(virtualPath);
        }

        // The system-folder branches apply only when targetInPackage is false and append group 3
        // directly, so any separator must come from the remainder itself.
        if (matchResults.Groups[2].Value.Equals("ProgramFilesX86", StringComparison.OrdinalIgnoreCase) && !targetInPackage)
        {
          windowsPath.Length = 0;
          windowsPath.Append(NativeMethods.GetSystemPath(NativeMethods.CSIDL.CSIDL_PROGRAM_FILESX86));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if ((matchResults.Groups[2].Value.Equals("ProgramFiles", StringComparison.OrdinalIgnoreCase)
                    || matchResults.Groups[2].Value.Equals("ProgramFilesX64", StringComparison.OrdinalIgnoreCase))
                     && !targetInPackage)
        {
          windowsPath.Length = 0;
          windowsPath.Append(NativeMethods.GetSystemPath(NativeMethods.CSIDL.CSIDL_PROGRAM_FILES));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if (matchResults.Groups[2].Value.Equals("System", StringComparison.OrdinalIgnoreCase) && !targetInPackage)
        {
          windowsPath.Length = 0;
          windowsPath.Append(NativeMethods.GetSystemPath(NativeMethods.CSIDL.CSIDL_SYSTEM));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if (matchResults.Groups[2].Value.Equals("SystemX86", StringComparison.OrdinalIgnoreCase) && !targetInPackage)
        {
          windowsPath.Length = 0;
          windowsPath.Append(NativeMethods.GetSystemPath(NativeMethods.CSIDL.CSIDL_SYSTEMX86));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if ((matchResults.Groups[2].Value.Equals("ProgramFilesCommon", StringComparison.OrdinalIgnoreCase) || matchResults.Groups[2].Value.Equals("ProgramFilesCommonX64", StringComparison.OrdinalIgnoreCase)) && !targetInPackage)
        {
          windowsPath.Length = 0;
          windowsPath.Append(NativeMethods.GetSystemPath(NativeMethods.CSIDL.CSIDL_PROGRAMFILES_COMMON));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if (matchResults.Groups[2].Value.Equals("ProgramFilesCommonX86", StringComparison.OrdinalIgnoreCase) && !targetInPackage)
        {
          windowsPath.Length = 0;
          windowsPath.Append(NativeMethods.GetSystemPath(NativeMethods.CSIDL.CSIDL_PROGRAMFILES_COMMONX86));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if ((matchResults.Groups[2].Value.Equals("AppData", StringComparison.OrdinalIgnoreCase)
            || matchResults.Groups[2].Value.Equals("Local AppData", StringComparison.OrdinalIgnoreCase)) && !targetInPackage)
        {
          windowsPath.Length = 0;
          // "Local AppData" maps to the local application data folder and "AppData" to the roaming
          // one.
          windowsPath.Append(NativeMethods.GetSystemPath(matchResults.Groups[2].Value.Equals("Local AppData", StringComparison.OrdinalIgnoreCase) ? NativeMethods.CSIDL.CSIDL_LOCAL_APPDATA : NativeMethods.CSIDL.CSIDL_APPDATA));
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else if (!matchResults.Groups[2].Value.Equals("AppVPackageRoot", StringComparison.OrdinalIgnoreCase) & targetInPackage)
        {
          Logger.LogMessage("adding Root\\Vfs to the path ");
          windowsPath.Append("\\Vfs\\");
          windowsPath.Append(matchResults.Groups[2].Value);
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        else
        {
          // Reached for AppVPackageRoot in either mode and for unrecognized tokens when
          // targetInPackage is false; both give Root plus the remainder, e.g.
          // "[{AppVPackageRoot}]\bin\x.exe" gives "Root\bin\x.exe".
          Logger.LogMessage("entered into AppVPackageRoot section");
          windowsPath.Append(matchResults.Groups[3].Value);
        }
        
        return windowsPath.ToString();
      }
      finally
      {
        Logger.LogExit();
      }
    }



    /// <summary>
    /// Builds a map from application id to the file type associations whose shell commands name
    /// that id, read from the user configuration of a DeploymentConfig document. It returns null
    /// for other kinds, when there are no association entries, or when the Subsystems,
    /// FileTypeAssociations or Extensions chain is missing.
    /// </summary>
    public Dictionary<string, List<AppFta>> GetFta()
    {
      Logger.LogEntry();

      if (m_xmlType == AppVXmlType.DeploymentConfig)
      {
        Logger.LogMessage("Fetching Ftas");

        try
        {

          var ftAs = new Dictionary<string, List<AppFta>>();
          // These lookups are not null-checked; a missing element throws NullReferenceException,
          // which the outer handler turns into a null result.
          m_xElSubsystems = m_xElUserConfiguration.Element(m_xmlns + "Subsystems");
          m_xElFileTypeAssociations = m_xElSubsystems.Element(m_xmlns + "FileTypeAssociations");
          // The Category match below is exact and case-sensitive, and every child of a matching
          // Extension counts as one entry; the query is lazy, so an Extension without Category
          // throws while Any or the foreach advances, outside the per-entry try, and the whole
          // call returns null.
          var xels = m_xElFileTypeAssociations.Element(m_xmlns + "Extensions");

          //Get extension elements of category "AppV.FileTypeAssociation"
          var extElements = from el in xels.Elements(m_xmlns + "Extension")
                            where el.Attribute("Category").Value.Equals("AppV.FileTypeAssociation")
                            from elt in el.Elements()
                            select elt;

          //Iterate if the number of fta elements is non-zero
          if (extElements.Any())
          {
            //Fetch Elements and attributes representing all fta attributes
            // Add Fta and all associated attributes to returnsets.
            foreach (var element in extElements)
            {
              // The per-entry handlers skip one malformed entry and keep the rest; entries lacking
              // FileExtension or ProgId are skipped silently.
              try
              {
                var fileExtension = element.Element(m_xmlns + "FileExtension");
                var fileProgId = element.Element(m_xmlns + "ProgId");
                if (fileProgId == null || fileExtension == null)
                    continue;

                // Missing Name, ContentType or Description children default to empty strings
                // instead of discarding the entry.
                var appFta = new AppFta();

                if (fileExtension.Element(m_xmlns + "Name") != null)
                  appFta.Extension = fileExtension.Element(m_xmlns + "Name").Value;
                else
                  appFta.Extension = string.Empty;


                if (fileExtension.Element(m_xmlns + "ContentType") != null)
                  appFta.MimeType = fileExtension.Element(m_xmlns + "ContentType").Value;
                else
                  appFta.MimeType = string.Empty;
                // Get the displayName and description.

                if (fileProgId.Element(m_xmlns + "Name") != null)
                {
                  appFta.Name = fileProgId.Element(m_xmlns + "Name").Value;

                  if (fileProgId.Element(m_xmlns + "Description") != null)
                    appFta.Description = fileProgId.Element(m_xmlns + "Description").Value;
                  else
                    appFta.Description = string.Empty;

                }
                else
                {
                  //we sure to default if name is not there and do not discard as in specification 
                  appFta.Name = string.Empty;
                  appFta.Description = string.Empty;
                }


                // An entry is attached to an application only when its ProgId has ShellCommands
                // with ApplicationId children; other entries are built but land in no list.
                var shellCommandsElt = fileProgId.Element(m_xmlns + "ShellCommands");
                if (shellCommandsElt != null)
                {
                  var shellCommandElementList = shellCommandsElt.Elements(m_xmlns + "ShellCommand");
                  if (shellCommandElementList != null)
                  {
                    var shellCommandElementsList = new List<string>();
                    foreach (var shellCommandElement in shellCommandElementList)
                    {
                      {
                        if (shellCommandElement.Element(m_xmlns + "ApplicationId") != null)
                        {
                          var appId = shellCommandElement.Element(m_xmlns + "ApplicationId").Value;
                          shellCommandElementsList.Add(appId);
                        }
                      }
                    }

                    // Distinct stops one entry from being listed twice for an application that
                    // several shell commands name; the same AppFta object is shared by every
                    // application it maps to.
                    var appidlist = shellCommandElementsList.Distinct().ToList();
                    foreach (var appid in appidlist)
                    {
                      List<AppFta> appList;

                      if (ftAs.TryGetValue(appid, out appList))
                      {
                        appList.Add(appFta);
                      }
                      else
                      {
                        ftAs.Add(appid, new List<AppFta> { appFta });
                      }
                    }
                  }
                }

              }

              catch (XmlException xmlEx)
              {
                Logger.LogError("Xml exception occurred while reading an extension", xmlEx);
                continue;
              }
              catch (NullReferenceException nullEx)
              {
                Logger.LogError("Null Reference exception occurred while reading an extension", nullEx);
                continue;
              }
            }
            // Returned even when every entry was skipped, so an empty dictionary means entries
            // existed but none mapped to an application.
            return ftAs;
          }
          // The category filter matched nothing; control falls through to the null return below.
          Logger.LogError("Number of extensions is zero.");
        }
        catch (NullReferenceException nullEx)
        {
          Logger.LogError("Null Reference exception occurred while reading extensions", nullEx);
        }
        catch (XmlException xmlEx)
        {
          Logger.LogError("Xml Exception occurred while reading extensions", xmlEx);
        }
        finally
        {
          Logger.LogExit();
        }
      }
      // Null for documents of other kinds, for zero entries, and after a caught exception.
      return null;
    }



    /// <summary>
    /// Sorts a shortcut path by its bracketed token into Common Desktop, Common Programs, User
    /// Pinned or Other, matching case-insensitively; a path without a token gives an empty string,
    /// which PriorityFinder treats as unknown.
    /// </summary>
    private static string ExtractShortcutLocation(string shortcutLocation)
    {
      Logger.LogEntry();

      try
      {
        var shortcutType = new StringBuilder();
        // Same pattern as ConvertToWindowsPath; only the token in group 2 is used here.
        string parse = @"^(\[{([^}]*)}\])(.*)";
        var regexObj = new Regex(parse);
        var matchResults = regexObj.Match(shortcutLocation);

        if (matchResults.Success)
        {
          if (matchResults.Groups[2].Value.Equals("Common Desktop", StringComparison.OrdinalIgnoreCase))
          {
            shortcutType.Append("Common Desktop");
          }
          else if (matchResults.Groups[2].Value.Equals("Common Programs", StringComparison.OrdinalIgnoreCase))
          {
            shortcutType.Append("Common Programs");
          }
          else if (matchResults.Groups[2].Value.Equals("User Pinned", StringComparison.OrdinalIgnoreCase))
          {
            shortcutType.Append("User Pinned");
          }
          else
          {
            shortcutType.Append("Other");
          }
        }
        return shortcutType.ToString();
      }
      finally
      {
        Logger.LogExit();
      }
    }



    /// <summary>
    /// Decides whether a newly seen shortcut should replace the one already chosen for an
    /// application, returning true to replace; the two file arguments are shortcut paths and the
    /// icon arguments their icon paths.
    /// </summary>
    private static bool PriorityFinder(string oldIconLocation, string newIconLocation, string oldFile, string newFile)
    {
      Logger.LogEntry();

      try
      {
        /*  Priority Finder is used to decide on the AppIcon.The priority order of the shortcuts created in 
        the following order 
        a) User Pinned
        b) Common Desktop
        c) Common Programs
        d) Others 
        */
        bool priorityChanged = false;
        // A new shortcut with no recognizable location never replaces the current one.
        var newShortcutCreationLocation = ExtractShortcutLocation(newFile);
        if (!string.IsNullOrEmpty(newShortcutCreationLocation))
        {
          var shortcutCreatedLocation = ExtractShortcutLocation(oldFile);
          if (!string.IsNullOrEmpty(shortcutCreatedLocation))
          {
            // A higher-ranked new location wins only when it brings a non-empty icon, e.g. a new
            // Common Desktop shortcut with an icon over an old Common Programs one returns true,
            // while two Other shortcuts never swap on location alone.
            if (newShortcutCreationLocation.Equals("User Pinned") && !string.IsNullOrEmpty(newIconLocation) && !shortcutCreatedLocation.Equals("User Pinned"))
            {
              priorityChanged = true;
            }
            if (newShortcutCreationLocation.Equals("Common Desktop") && !string.IsNullOrEmpty(newIconLocation) && (shortcutCreatedLocation.Equals("Common Programs") || shortcutCreatedLocation.Equals("Other")))
            {
              priorityChanged = true;
            }

            if (newShortcutCreationLocation.Equals("Common Programs") && !string.IsNullOrEmpty(newIconLocation) && shortcutCreatedLocation.Equals("Other"))
            {
              priorityChanged = true;
            }
            // Regardless of rank, a new shortcut with an icon replaces a current one without an
            // icon, e.g. a new Other shortcut with an icon over an iconless User Pinned one
            // returns true.
            if (!string.IsNullOrEmpty(newIconLocation) && string.IsNullOrEmpty(oldIconLocation))
            {
              priorityChanged = true;
            }
          }
          else
          {
            // A current shortcut whose path has no token is replaced by any new one that has a
            // token.
            priorityChanged = true;
          }

        }
        return priorityChanged;
      }
      finally
      {
        Logger.LogExit();
      }

    }



    /// <summary>
    /// Maps each shortcut File path to its Icon path for AppVManifest documents; it returns null
    /// for other kinds, when there are no shortcut entries, or on a caught exception.
    /// </summary>
    public Dictionary<string, string> GetShortcutIconsLocations()
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          return null;
        }
        var dic = new Dictionary<string, string>();
        // A package without Extensions throws NullReferenceException when the query below is first
        // enumerated, and the result is null.
        var xels = m_xElPackage.Element(m_xmlns_appv + "Extensions");
        //Get extension elements of category "AppV.Shortcut"
        var extElements = from el in xels.Elements(m_xmlns_appv + "Extension")
                          where el.Attribute("Category").Value.Equals("AppV.Shortcut")
                          from elt in el.Elements()
                          select elt;

        // Materializes the lazy query once so that Any and the foreach do not each re-run the
        // filter.
        var extensionElements = extElements as IList<XElement> ?? extElements.ToList();

        //Iterate if the number of shortcut elements is non-zero
        if (!extensionElements.Any())
        {
          return null;
        }
        //Fetch All Icon paths from the manifest.

        foreach (var ext in extensionElements)
        {
          var file = ext.Element(m_xmlns_appv + "File");
          var icon = ext.Element(m_xmlns_appv + "Icon");
          // Shortcuts lacking File or Icon are skipped; the rest are kept with no priority choice,
          // since the key is the file path, not the application.
          if ((file == null) || (icon == null))
          {
            continue;
          }
          // A File value seen twice makes Add throw ArgumentException, which neither handler
          // catches, so it reaches the caller.
          dic.Add(file.Value, icon.Value);
        }
        return dic;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading an extension", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Null Reference exception occurred while reading an extension", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Picks one icon per application id from the AppV.Shortcut extensions, keeping for each id the
    /// shortcut that PriorityFinder ranks best. It returns the id-to-icon map, or null for other
    /// kinds, when there are no shortcuts, or on a caught exception.
    /// </summary>
    public Dictionary<string, string> GetIcons()
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          return null;
        }
        Logger.LogMessage("Fetching Icon");

        var returnIconLocations = new Dictionary<string, string>();
        // Holds the File path of the chosen shortcut per id, because PriorityFinder ranks by
        // shortcut path and not by icon.
        var returnFileLocations = new Dictionary<string, string>();
        var xels = m_xElPackage.Element(m_xmlns_appv + "Extensions");

        //Get extension elements of category "AppV.Shortcut"
        var extElements = from el in xels.Elements(m_xmlns_appv + "Extension")
                          where el.Attribute("Category").Value.Equals("AppV.Shortcut")
                          from elt in el.Elements()
                          select elt;

        var extensionElements = extElements as IList<XElement> ?? extElements.ToList();

        //Iterate if the number of shortcut elements is non-zero
        if (!extensionElements.Any())
        {
          Logger.LogMessage("Number of extensions is zero.");
          return null;
        }
        //Fetch All Icon paths from the manifest.

        foreach (var ext in extensionElements)
        {
          var file = ext.Element(m_xmlns_appv + "File");
          var appId = ext.Element(m_xmlns_appv + "ApplicationId");
          var icon = ext.Element(m_xmlns_appv + "Icon");
          // Only shortcuts carrying File, ApplicationId and Icon take part.
          if ((file == null) || (appId == null) || (icon == null))
          {
            continue;
          }

          string fileName = file.Value;
          string applicationId = appId.Value;
          string iconLocation = icon.Value;

          string oldIconLocation, oldFileName;
          // For an id already seen, the old and new shortcuts go to PriorityFinder and both maps
          // change together only on replace, e.g. a Common Programs shortcut followed by a Common
          // Desktop one with an icon ends with the Desktop icon.
          if (returnIconLocations.TryGetValue(applicationId, out oldIconLocation) &&
                  returnFileLocations.TryGetValue(applicationId, out oldFileName))
          {
            var priorityChanged = PriorityFinder(oldIconLocation, iconLocation, oldFileName, fileName);
            if (!priorityChanged)
            {
              continue;
            }
            returnIconLocations[applicationId] = iconLocation;
            returnFileLocations[applicationId] = fileName;
          }
          else
          {
            if (returnIconLocations.TryGetValue(applicationId, out oldIconLocation) ||
                returnFileLocations.TryGetValue(applicationId, out oldFileName))
            {
              continue;
              // Reached here as we have Icon already,do not want to put empty string for Icon
            }
            // The first shortcut for an id is taken as it is, even with an empty icon; later ones
            // must win PriorityFinder to replace it.
            returnIconLocations.Add(applicationId, iconLocation);
            returnFileLocations.Add(applicationId, fileName);
          }
        }
        return returnIconLocations;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading an extension", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Null Reference exception occurred while reading an extension", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Returns the command-line Arguments of the best shortcut per application id. They are read
    /// from a DeploymentConfig under UserConfiguration/Subsystems/Shortcuts or from an AppVManifest
    /// under Package/Extensions; other kinds give null.
    /// </summary>
    public Dictionary<string, string> GetCmdLineArgs()
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.DeploymentConfig && m_xmlType != AppVXmlType.AppVManifest)
        {
          return null;
        }

        var dic = new Dictionary<string, string>();
        var returnFileLocations = new Dictionary<string, string>();
        var returnIconLocations = new Dictionary<string, string>();
        // xns holds the namespace of whichever document kind is read, so one loop below serves
        // both.
        XNamespace xns;
        XElement xel;

        if (m_xmlType == AppVXmlType.DeploymentConfig)
        {
          // Stored in fields as a side effect; any missing link in this chain throws
          // NullReferenceException and gives null.
          m_xElSubsystems = m_xElUserConfiguration.Element(m_xmlns + "Subsystems");
          m_xElShortcuts = m_xElSubsystems.Element(m_xmlns + "Shortcuts");
          xel = m_xElShortcuts.Element(m_xmlns + "Extensions");
          xns = m_xmlns;
        }
        else
        {
          xel = m_xElPackage.Element(m_xmlns_appv + "Extensions");
          xns = m_xmlns_appv;
        }
        //Get extension elements of category "AppV.Shortcut"
        var extElements = from el in xel.Elements(xns + "Extension")
                          where el.Attribute("Category").Value.Equals("AppV.Shortcut")
                          from elt in el.Elements()
                          select elt;

        //Iterate if the number of shortcut elements is non-zero

        if (!extElements.Any())
        {
          Logger.LogMessage("Number of extensions is zero.");
          return null;
        }

        // The query is not materialized, so this loop runs the category filter again after Any
        // already ran it.
        foreach (var ext in extElements)
        {
          var fileName = ext.Element(xns + "File");
          var iconLocation = ext.Element(xns + "Icon");
          var shortcutElement = ext.Element(xns + "ApplicationId");
          var appArguments = ext.Element(xns + "Arguments");
          // Arguments is required here, unlike in GetIcons, so shortcuts without arguments never
          // compete; ApplicationId is optional.
          if (iconLocation == null || fileName == null || appArguments == null)
          {
            continue;
          }
          var file = fileName.Value;
          // Without ApplicationId, the shortcut File path stands in as the key, so such shortcuts
          // are grouped per file rather than per application.
          var applicationId = shortcutElement == null ? fileName.Value : shortcutElement.Value;
          var appArgs = appArguments.Value;
          var icon = iconLocation.Value;

          Logger.LogMessage(string.Format(CultureInfo.InvariantCulture,
            "Found Extension. file:{0}, appId: {1}, appArguments:{2}, iconLocation:{3}",
            file, applicationId,
            appArgs, icon));

          string oldIconLocation, oldFileName;
          // Same rule as GetIcons: the arguments, file and icon move together when PriorityFinder
          // returns true, e.g. a later User Pinned shortcut with an icon replaces the arguments of
          // an earlier Common Desktop one.
          if (returnIconLocations.TryGetValue(applicationId, out oldIconLocation) &&
                  returnFileLocations.TryGetValue(applicationId, out oldFileName))
          {
            var priorityChanged = PriorityFinder(oldIconLocation, icon, oldFileName, file);
            if (priorityChanged)
            {
              dic[applicationId] = appArgs;
              returnFileLocations[applicationId] = file;
              returnIconLocations[applicationId] = icon;
            }
          }
          else
          {
            // On first sighting the id is in neither tracking map, so its arguments are recorded
            // along with the file and icon used for later comparisons.
            if (! returnIconLocations.TryGetValue(applicationId, out oldIconLocation) && 
                ! returnFileLocations.TryGetValue(applicationId, out oldFileName))
            {
                dic.Add(applicationId, appArgs);
                returnFileLocations.Add(applicationId, file);
                returnIconLocations.Add(applicationId, icon);
            }


          }
        }
        // May be empty when every shortcut lacked Icon, File or Arguments.
        return dic;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading an extension", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml exception occurred while reading an extension", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Looks up the display name of the application whose Id equals appId in a case-sensitive
    /// comparison. AppVManifest reads VisualElements/Name in the AppV namespace, AppxManifest reads
    /// the DisplayName attribute of uap VisualElements, and other kinds or no match give null.
    /// </summary>
    public string GetAppName(string appId)
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType == AppVXmlType.AppVManifest)
        {
                  m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Applications");
                var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Application")
                               select el;
                  if (elements != null)
                  {
                    foreach (var element in elements)
                    {            
                      var id = element.Attribute("Id");
                      // An application without VisualElements throws NullReferenceException here,
                      // which ends the whole search with null even if a later entry would match.
                      var dispName = element.Element(m_xmlns_appv + "VisualElements").Element(m_xmlns_appv + "Name");
                      if (id != null && dispName != null)
                      {
                        if (id.Value.Equals(appId))
                        {
                          return dispName.Value;
                        }
                      }
                    }
                  }
        }
        else if (m_xmlType == AppVXmlType.AppxManifest)
        {
          m_xElApplications = m_xElPackage.Element(m_xmlns_appx + "Applications");
          var elements = from el in m_xElApplications.Elements(m_xmlns_appx + "Application")
                         select el;
          if (elements == null)
            return null;

          foreach (var element in elements)
          {
            var id = element.Attribute("Id");
            // An Appx application without Id, or a matching one without VisualElements or
            // DisplayName, throws NullReferenceException and the result is null.
            if (id.Value.Equals(appId))
            {
              var ve = element.Element(m_xmlns_appx_uap + "VisualElements");
              var displayName = ve.Attribute("DisplayName");
              return displayName.Value;
            }
          }
        }
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);

      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Returns VisualElements/Version of the AppV application whose Id matches appId exactly; it
    /// gives null for other kinds, no match, a matching entry without Version, or a caught
    /// exception.
    /// </summary>
    public string GetAppVersion(string appId)
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          return null;
        }

        m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Applications");
        var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Application")
                       select el;
        if (elements != null)
        {
          foreach (var element in elements)
          {
            var id = element.Attribute("Id");
            // Holds the Version element; as in GetAppName, an application without VisualElements
            // ends the search.
            var dispName = element.Element(m_xmlns_appv + "VisualElements").Element(m_xmlns_appv + "Version");
            if (id != null && dispName != null)
            {
              if (id.Value.Equals(appId))
              {
                return dispName.Value;
              }
            }
          }
        }
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);

      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Reports whether the AppV application with the given Id has TargetInPackage set to true,
    /// ignoring case; other document kinds, no matching Id, a missing attribute and a caught
    /// exception all answer true.
    /// </summary>
    public bool GetTargetInPackage(string appId)
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          // Documents of other kinds answer true without reading anything.
          return true;
        }

        m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Applications");
        var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Application")
                       select el;

        if (elements != null)
        {
          foreach (var element in elements)
          {

            var id = element.Attribute("Id");
            if (id != null)
            {
              if (id.Value.Equals(appId))
              {
                var targetAttr = element.Attribute("TargetInPackage");
                if (targetAttr == null)
                {
                  Logger.LogMessage("TargetInPackage is not specified. defaulting to true");
                  return true;
                }
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "TargetInPackage = {0}", targetAttr.Value));
                // Any value other than true, such as false or 0, answers false.
                return targetAttr.Value.Equals("true", StringComparison.OrdinalIgnoreCase);            
              }
            }
          }
        }
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);

      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      // Reached when no application matched, or after a caught exception.
      Logger.LogMessage("TargetInPackage could not be determined. defaulting to true");
      return true;
    }



    /// <summary>
    /// Finds the WorkingDirectory of the first AppV.Shortcut extension whose ApplicationId equals
    /// appId ignoring case, reading the same shortcut locations as GetCmdLineArgs. Exceptions other
    /// than NullReferenceException and XmlException are logged and then rethrown.
    /// </summary>
    public string GetWorkingDirectory(string appId)
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.AppVManifest && m_xmlType != AppVXmlType.DeploymentConfig)
        {
          return null;
        }

        // These logs record which cached roots and lookups are null, so a trace shows where the
        // chain breaks.
        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "m_xElUserConfiguration IsNull = {0}", (m_xElUserConfiguration == null)));
        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "m_xElPackage IsNull = {0}", (m_xElPackage == null)));
        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "xmlType ={0}", m_xmlType));

        XElement xel;
        XNamespace ns;
        if (m_xmlType == AppVXmlType.DeploymentConfig)
        {
          m_xElSubsystems = m_xElUserConfiguration.Element(m_xmlns + "Subsystems");
          m_xElShortcuts = m_xElSubsystems.Element(m_xmlns + "Shortcuts");
          xel = m_xElShortcuts.Element(m_xmlns + "Extensions");
          ns = m_xmlns;
        }
        else
        {
          xel = m_xElPackage.Element(m_xmlns_appv + "Extensions");
          ns = m_xmlns_appv;
        }

        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Extensions Element Name = {0}", ns + "Extensions"));

        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "xElAppvExtensions IsNull = {0}", (xel == null)));

        //Get extension elements of category "AppV.Shortcut"
        var xElAppvExtensionList = from el in xel.Elements(ns + "Extension")
                                   where el.Attribute("Category").Value.Equals("AppV.Shortcut")
                                   from elt in el.Elements()
                                   select elt;

        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "xElAppvExtensionList IsNull = {0}", (xElAppvExtensionList == null)));

        // Any runs the lazy category filter; an Extension without Category throws
        // NullReferenceException there and the result is null.
        if (xElAppvExtensionList == null || !xElAppvExtensionList.Any())
        {
          Logger.LogMessage("No Extensions were found");
          return null;
        }

        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "ns IsNull = {0}", (ns == default(XNamespace))));

        foreach (var element in xElAppvExtensionList)
        {
          var xElApplicationId = element.Element(ns + "ApplicationId");
          var xElWorkingDir = element.Element(ns + "WorkingDirectory");

          Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "xElApplicationId IsNull = {0} xElWorkingDir IsNull = {1}", xElApplicationId == null, xElWorkingDir == null));

          if (xElApplicationId == null || xElWorkingDir == null)
          {
            continue;
          }

          Logger.LogMessage("Found WorkingDirectory Element");

          var applicationId = xElApplicationId.Value;
          // The comparison ignores case, unlike the exact matching in GetAppName and
          // GetTargetPath; the first matching shortcut wins even if later ones also carry a
          // working directory.
          if (applicationId.Equals(appId,StringComparison.OrdinalIgnoreCase))
          {
            var workingDirectory = xElWorkingDir.Value;
            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "workingDirectory = {0} ", workingDirectory));
            
            return workingDirectory;
          }
        }
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading an extension", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading an extension", xmlEx);
      }
      catch (Exception ex)
      {
        // Any other exception is logged and rethrown to the caller instead of being turned into
        // null.
        Logger.LogError("An exception occurred while reading an extension", ex);
        throw;
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }

    /// <summary>
    /// Builds a ManifestApplication for every AppV application with its Id, name, version, target,
    /// icon and TargetInPackage, using empty strings for missing parts. Documents of other kinds
    /// give an empty collection, and caught exceptions an empty sequence.
    /// </summary>
    public IEnumerable<ManifestApplication> GetApplications2()
    {
      Logger.LogEntry();

      try
      {
        //Work with applications only for appv Manifest
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          // An empty collection, not null, so callers can enumerate without a check.
          return new Collection<ManifestApplication>();
        }
        m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Applications");
        var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Application")
                       select el;
        var appilist = new List<ManifestApplication>();
        //Fetch Elements and attributes representing all applications.
        foreach (var element in elements)
        {
          //Right now generate the list of elements and attributes with the following order
          //Element(Target, Icon, VisualElement->Name,VisualElement->Version).
          var id = element.Attribute("Id");
          // A missing attribute means true below; a present value goes through Boolean.Parse,
          // which accepts only true or false, in any case and with surrounding whitespace, and
          // otherwise throws FormatException, which this method does not catch.
          var targetInPackage = element.Attribute("TargetInPackage");
          // An application without VisualElements throws NullReferenceException, which discards
          // the list built so far and returns an empty sequence.
          var displayName = element.Element(m_xmlns_appv + "VisualElements").Element(m_xmlns_appv + "Name");
          var vElement = element.Element(m_xmlns_appv + "VisualElements").Element(m_xmlns_appv + "Version");
          var target = element.Element(m_xmlns_appv + "Target");
          var icon = element.Element(m_xmlns_appv + "Icon");


          //Set Parameters Verify and set the values that are null in the Row subtype
          var appManifest = new ManifestApplication
          {
            Id = id == null ? string.Empty : id.Value,
            Name = displayName == null ? string.Empty : displayName.Value,
            Version = vElement == null ? string.Empty : vElement.Value,
            Target = target == null ? string.Empty : target.Value,
            TargetInPackage = (targetInPackage == null) || Boolean.Parse(targetInPackage.Value),
            IconPath = icon == null ? string.Empty : icon.Value
          };

          //Add the row subtype to the result table.
          appilist.Add(appManifest);
        }
        // One entry per Application element, in document order.
        return appilist;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);


      }
      finally
      {
        Logger.LogExit();
      }
      return Enumerable.Empty<ManifestApplication>();
    }



    /// <summary>
    /// Maps application Id to display name. For AppVManifest the name is VisualElements/Name passed
    /// through SingleAdminHelper.EscapeBrokerAppName; for AppxManifest it is the raw DisplayName
    /// attribute. Other kinds give null.
    /// </summary>
    public Dictionary<string, string> GetApplications()
    {
      Logger.LogEntry();
      try
      {
        if (m_xmlType == AppVXmlType.AppVManifest)
        {
          var returnDictionary = new Dictionary<string, string>();
          m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Applications");
          var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Application")
                         select el;
          if (elements != null)
          {
            foreach (var element in elements)
            {
              var id = element.Attribute("Id");
             var displayName = element.Element(m_xmlns_appv + "VisualElements").Element(m_xmlns_appv + "Name");
              // Applications missing Id or name are skipped; a repeated Id makes Add throw
              // ArgumentException, which is not caught here.
              if (id != null && displayName != null)
              {
                  returnDictionary.Add(id.Value, Vda.Common.SingleAdminHelper.EscapeBrokerAppName(displayName.Value));
              }
            }
          }
          return returnDictionary;
        }

        if (m_xmlType == AppVXmlType.AppxManifest)
        {
          var returnDictionary = new Dictionary<string, string>();
          m_xElApplications = m_xElPackage.Element(m_xmlns_appx + "Applications");
          var elements = from el in m_xElApplications.Elements(m_xmlns_appx + "Application")
                         select el;
          if (elements != null)
          {
            foreach (var element in elements)
            {
              var id = element.Attribute("Id");
              // A missing uap VisualElements throws NullReferenceException on the next line and
              // turns the result into null.
              var ve = element.Element(m_xmlns_appx_uap + "VisualElements");
              var displayName = ve.Attribute("DisplayName");
              if (id != null && displayName != null)
              {
                returnDictionary.Add(id.Value, displayName.Value);

              }
            }
          }
          return returnDictionary;
        }
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }

      
      // Reached for UserConfig and DeploymentConfig documents and after a caught exception.
      return null;
    }



    /// <summary>
    /// Maps application id to FileTypeAssociation records built from the AppV.FileTypeAssociation
    /// extensions of an AppVManifest. Other kinds and packages without Extensions give an empty
    /// dictionary. There are no catch blocks, so exceptions from malformed entries reach the
    /// caller.
    /// </summary>
    public Dictionary<string, List<FileTypeAssociation>> GetFileTypeAssociation()
    {
      Logger.LogEntry();
      var returnDictionary = new Dictionary<string, List<FileTypeAssociation>>();

      try
      {
        if (m_xmlType == AppVXmlType.AppVManifest)
        {
          var xels = m_xElPackage.Element(m_xmlns_appv + "Extensions");
          //Get extension elements of category "AppV.FileTypeAssociation"
          if (xels != null)
          {
            // Unlike GetFta, Extension elements without a Category attribute are filtered out here
            // rather than throwing.
            var extElements =
              from extentionElement in
                (from el in xels.Elements(m_xmlns_appv + "Extension")
                 select new
                 {
                   extentionElement = el, xAttribute = el.Attribute("Category")
                 })
              where
                ((extentionElement.xAttribute != null) &&
                 extentionElement.xAttribute.Value.Equals("AppV.FileTypeAssociation"))
              from fileTypeAssociationElement in extentionElement.extentionElement.Elements()
              select fileTypeAssociationElement;

            foreach (var element in extElements)
            {
              var fileExtension = element.Element(m_xmlns_appv + "FileExtension");
              var fileProgId = element.Element(m_xmlns_appv + "ProgId");

              // Entries without FileExtension, ProgId or ProgId/ShellCommands are skipped before
              // any records are built.
              if ((fileProgId == null) || (fileExtension == null))
                continue;

              var shellCommandsElt = fileProgId.Element(m_xmlns_appv + "ShellCommands");
              if (shellCommandsElt == null)
                continue;

              //Element representing  all Fta properties in manifest(Added to Filetype).

              var xSourceName = fileExtension.Element(m_xmlns_appv + "Name");
              var xSourceType = fileExtension.Element(m_xmlns_appv + "ContentType");

              var xName = fileProgId.Element(m_xmlns_appv + "Name");
              var xDescription = fileProgId.Element(m_xmlns_appv + "Description");

              // FileExtension/Name may hold several extensions separated by semicolons, each given
              // a leading dot if it lacks one, e.g. "txt;.log" gives ".txt" and ".log"; a missing
              // Name element throws NullReferenceException to the caller.
              var extensions = (from o in xSourceName.Value.Split(';')
                                select o.StartsWith(".", StringComparison.OrdinalIgnoreCase) ? o : "." + o)
                                    .ToArray();

                    //if there are multiple extensions there should be same no of names
                    var names = xName.Value.Split(';');


                    // Extensions pair with ProgId names by position, and extra extensions reuse
                    // the last name, e.g. three extensions with names "A;B" get A, B and B;
                    // ContentType and Description are shared by all of them.
                    var ftaList = new List<FileTypeAssociation>();
                    for (var i = 0; i < extensions.Length; i++)
                    {
                      var appFta = new FileTypeAssociation
                      {
                        Extension = extensions.ElementAt(i),
                        MimeType = xSourceType != null ? xSourceType.Value : string.Empty,
                        Description = xDescription != null ? xDescription.Value : string.Empty,
                        Name = (names.Length - 1) >= i ? names.ElementAt(i) : names.Last()
                      };
                      ftaList.Add(appFta);
                    }

              var shellCommandElementList = shellCommandsElt.Elements(m_xmlns_appv + "ShellCommand");
              var shellCommandElementsList = new List<string>();
              foreach (var shellCommandElement in shellCommandElementList)
              {
                {
                  // Shell commands without ApplicationId add nothing.
                  if (shellCommandElement.Element(m_xmlns_appv + "ApplicationId") == null)
                    continue;

                  var appIdEl = shellCommandElement.Element(m_xmlns_appv + "ApplicationId");
                  var appId = appIdEl != null ? appIdEl.Value : string.Empty;

                  shellCommandElementsList.Add(appId);
                }
              }
              // Distinct keeps an application from receiving the same records twice; each
              // application gets its own list, but the FileTypeAssociation objects in it are
              // shared between applications.
              var appidlist = shellCommandElementsList.Distinct().ToList();
              foreach (var appid in appidlist)
              {
                List<FileTypeAssociation> appList;

                if (returnDictionary.TryGetValue(appid, out appList))
                {
                  // An application named in several associations collects the records of all of
                  // them.
                  appList.AddRange(ftaList);
                }
                else
                {
                  returnDictionary.Add(appid, new List<FileTypeAssociation>(ftaList));
                }
              }

            }
          }
        }
        return returnDictionary;
      }
      finally
      {

        Logger.LogExit();
      }

     
    }



    /// <summary>
    /// Collects every Shortcut child of every AppV Extension, whatever its Category, into Shortcut
    /// objects with empty strings for missing parts. Documents of other kinds and packages without
    /// Extensions give an empty result.
    /// </summary>
    public IEnumerable<Shortcut> GetShortcuts()
    {
      Logger.LogEntry();

      var returnList = new List<Shortcut>();

      try
      {
        //Work with shortcuts only for appv Manifest
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          // An empty list, not null, for documents of other kinds.
          return returnList;
        }

        // The m_xElApplications field holds the Extensions element here.
        m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Extensions");

        if (m_xElApplications != null)
        {
          var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Extension")
                         select el;

          //Fetch Elements and attributes representing all shortcuts
          foreach (var rElementElements in elements)
          {
            var shortCutElements = rElementElements.Elements(m_xmlns_appv + "Shortcut");
            foreach (var shortCutElement in shortCutElements)
            {
              var xel_file = shortCutElement.Element(m_xmlns_appv + "File");
              var xel_target = shortCutElement.Element(m_xmlns_appv + "Target");
              var xel_icon = shortCutElement.Element(m_xmlns_appv + "Icon");
              var xel_args = shortCutElement.Element(m_xmlns_appv + "Arguments");
              var xel_workDir = shortCutElement.Element(m_xmlns_appv + "WorkingDirectory");
              var xel_shorCutType = shortCutElement.Element(m_xmlns_appv + "ShowCommand");
              var xel_applicationId = shortCutElement.Element(m_xmlns_appv + "ApplicationId");

              //Set shortcut parameters check for null values.
              var file = xel_file == null ? string.Empty : xel_file.Value;
              var target = xel_target == null ? string.Empty : xel_target.Value;
              var icon = xel_icon == null ? string.Empty : xel_icon.Value;
              var args = xel_args == null ? string.Empty : xel_args.Value;
              var workDir = xel_workDir == null ? string.Empty : xel_workDir.Value;
              var showType = xel_shorCutType == null ? string.Empty : xel_shorCutType.Value;
              // Without ApplicationId, the Target path stands in as the application id.
              var appId = xel_applicationId == null ? target : xel_applicationId.Value;

              //Set the shortcuts paramaters to that of the row subtype
              var appShortcuts = new Shortcut(file, target, icon, args, workDir, showType, appId);

              returnList.Add(appShortcuts);
            }
          }
        }
        // Distinct relies on Shortcut's equality and is deferred, so duplicates are removed only
        // when the caller enumerates.
        return returnList.Distinct();
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      // Only reached after a caught exception; any partial list is discarded.
      return Enumerable.Empty<Shortcut>();
    }



    /// <summary>
    /// Returns the launch target of the application whose Id equals applicationId exactly: the
    /// Target element for AppVManifest or the Executable attribute for AppxManifest; other kinds or
    /// no match give null.
    /// </summary>
    public string GetTargetPath(string applicationId)
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType == AppVXmlType.AppVManifest)
        {
          m_xElApplications = m_xElPackage.Element(m_xmlns_appv + "Applications");
          var elements = from el in m_xElApplications.Elements(m_xmlns_appv + "Application")
                         select el;

          if (elements == null)
            return null;

          foreach (var element in elements)
          {            
            var id = element.Attribute("Id");
            var target = element.Element(m_xmlns_appv + "Target");
            // An application missing Id or Target ends the search with null at that point, so
            // applications after it are not examined.
            if (id == null || target == null)
              return null;

            if (id.Value.Equals(applicationId))
              return target.Value;
          }
        }
        else if (m_xmlType == AppVXmlType.AppxManifest)
        {
          m_xElApplications = m_xElPackage.Element(m_xmlns_appx + "Applications");
          var elements = from el in m_xElApplications.Elements(m_xmlns_appx + "Application")
                         select el;
          if (elements == null)
            return null;

          foreach (var element in elements)
          {
            
            var id = element.Attribute("Id");
            // Each Appx application needs an Id, and the matching one an Executable attribute;
            // otherwise NullReferenceException is caught and null returned.
            if (id.Value.Equals(applicationId))
              return element.Attribute("Executable").Value;
          }
        }
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Lists the Ids of applications under UserConfiguration/Applications whose Enabled attribute
    /// is false, ignoring case. Only DeploymentConfig and UserConfig are read, and the result is
    /// null rather than an empty array when none qualify.
    /// </summary>
    public string[] GetDisabledApps()
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.DeploymentConfig && m_xmlType != AppVXmlType.UserConfig)
        {
          return null;
        }
        m_xElApplications = m_xElUserConfiguration.Element(m_xmlns + "Applications");
        var elements = from el in m_xElApplications.Elements(m_xmlns + "Application")
                       select el;

        // A missing Applications element throws NullReferenceException here and the result is
        // null.
        if (!elements.Any())
        {
          return null;
        }
        //Fetch Elements and attributes representing all applications.
        //check if it is disabled ,and add only if disabled.
        var ret_list = new List<string>();

        foreach (var element in elements)
        {
          var id = element.Attribute("Id");
          var enabled = element.Attribute("Enabled");
          // Applications without Enabled or Id count as neither disabled nor enabled, so they
          // appear neither here nor in GetEnabledApps.
          if (enabled != null && id != null && enabled.Value.Equals("false", StringComparison.OrdinalIgnoreCase))
          {
            ret_list.Add(id.Value);
          }
        }
        return ret_list.Any() ? ret_list.ToArray() : null;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }



    /// <summary>
    /// Mirrors GetDisabledApps but keeps Ids whose Enabled attribute is true; values other than
    /// true or false land in neither list.
    /// </summary>
    public string[] GetEnabledApps()
    {
      Logger.LogEntry();
      try
      {
        if (m_xmlType != AppVXmlType.DeploymentConfig && m_xmlType != AppVXmlType.UserConfig)
        {
          return null;
        }
        m_xElApplications = m_xElUserConfiguration.Element(m_xmlns + "Applications");
        var elements = from el in m_xElApplications.Elements(m_xmlns + "Application")
                       select el;

        if (!elements.Any())
        {
          return null;
        }
        //Fetch Elements and attributes representing all applications.
        //check if it is enabled ,and add only if enabled.
        var ret_list = new List<string>();

        foreach (var element in elements)
        {
          var id = element.Attribute("Id");
          var enabled = element.Attribute("Enabled");

          if (enabled != null && id != null && enabled.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
          {
            ret_list.Add(id.Value);
          }
        }
        // An empty result is reported as null, the same as a missing section or a caught
        // exception.
        return ret_list.Any() ? ret_list.ToArray() : null;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError("Null Reference exception occurred while reading applications", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading applications", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }

      return null;
    }



    /// <summary>
    /// Set only for AppVManifest documents and null for every other kind.
    /// </summary>
    public string PackageGuid
    {
      get
      {
        return m_packageId != null ? m_packageId.Value : null;
      }
    }



    /// <summary>
    /// Set only for AppVManifest documents, like PackageGuid.
    /// </summary>
    public string PackageVersionGuid
    {
      get
      {
        return m_packageVersionId != null ? m_packageVersionId.Value : null;
      }
    }



    /// <summary>
    /// Read for both AppVManifest and AppxManifest, null for configuration documents.
    /// </summary>
    public string PackageVersion
    {
      get
      {
        return m_PackageVersion != null ? m_PackageVersion.Value : null;
      }
    }



    /// <summary>
    /// Read only for AppxManifest documents.
    /// </summary>
    public string PackagePublisher
    {
      get
      {
        return m_packagePublisher != null ? m_packagePublisher.Value : null;

      }
    }



    /// <summary>
    /// Read only for AppxManifest documents.
    /// </summary>
    public string PackageName
    {
      get
      {
        return m_packageName != null ? m_packageName.Value : null;

      }
    }



    /// <summary>
    /// Serializes the parsed document; for input wrapped in a string element this is the inner
    /// document, not the wrapper.
    /// </summary>
    public override string ToString()
    {
      return m_xDoc.ToString();
    }



    //Returns Properties of an appv package
    //Returns null the xmlType of the object is not Appv manifest
    public Dictionary<string, string> PackageProperties()
    {
      Logger.LogEntry();

      try
      {
        if (m_xmlType != AppVXmlType.AppVManifest)
        {
          return null;
        }

        // Properties is looked up in the default namespace, and each child becomes an entry keyed
        // by its local name with its text, e.g. a DisplayName child with text App maps DisplayName
        // to App.
        var dict = new Dictionary<string, string>();
        var properties = m_xElPackage.Element(m_xmlns + "Properties");

        if (properties != null)
        {
          var properTies = from el in properties.Elements()
                           select el;
          foreach (var prop in properTies)
          {
            // Two children with the same local name make Add throw ArgumentException, which is not
            // caught here.
            dict.Add(prop.Name.LocalName, prop.Value);
          }
        }
        // A package without Properties returns an empty dictionary, not null.
        return dict;
      }
      catch (NullReferenceException nullEx)
      {
        Logger.LogError(" Null Reference exception occurred while reading properties", nullEx);
      }
      catch (XmlException xmlEx)
      {
        Logger.LogError("Xml Reference exception occurred while reading properties", xmlEx);
      }
      finally
      {
        Logger.LogExit();
      }
      return null;
    }
  }
}
