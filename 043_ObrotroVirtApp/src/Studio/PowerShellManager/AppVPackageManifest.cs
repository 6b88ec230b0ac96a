using System;
using System.Collections.Generic;
using System.IO;
using Obrotro.VirtApp.Vda.Common;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// The manifest of an App-V package (.appv): the same reading as an appx manifest, with the
    /// App-V extensions (icons, shortcuts, file type associations) that its parser adds.
    /// </summary>
    public class AppVPackageManifest : AppxPackageManifest
    {
        public static AppVPackageManifest GetPkgManifest(String packageAppVFile)
        {
            return new AppVPackageManifest(packageAppVFile, "AppxManifest.xml");
        }

        public AppVPackageManifest(String packageAppVFile, String appxManifestFileName)
            : base(packageAppVFile, appxManifestFileName, AppVXmlType.AppVManifest)
        {
        }

        public AppVPackageManifest(Stream xmlFileStream)
            : base(xmlFileStream, AppVXmlType.AppVManifest)
        {
        }

        public string PackageVersionGuid
        {
            get { return m_xmlParser.PackageVersionGuid; }
        }

        public IEnumerable<Shortcut> GetShortcuts()
        {
            return m_xmlParser.GetShortcuts();
        }
    }

    public class FileTypeAssociation
    {
        public string Extension { get; set; }

        public string MimeType { get; set; }

        public string Description { get; set; }

        public string Name { get; set; }
    }
}
