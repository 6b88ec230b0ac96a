/*
 * Reads product install locations, farm and zone names, versions and per-session client details
 * for the Obrotro products from HKEY_LOCAL_MACHINE, and returns them as strings. Many getters
 * share one pattern. When GetSysInfos.isX64() is true, they try a key under Wow6432Node first and
 * fall back to a native key when the result is empty. On other systems they read only the native
 * key. The getters with a try block turn any exception into an empty string, except
 * GetDesktopCatalogName, which gives null. The session readers near the end read the shared
 * Thinwire key or a Thinwire key suffixed with a session id. Small wrappers, XaMajorVersion and
 * GetXdUserClientOs build on those readers by passing fixed value names or parsing the text they
 * return.
 */
using System;
using Microsoft.Win32;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.Obrotro
{
    /// <summary>
    /// Holds no fields, so every member reads the registry again on each call; nothing is cached,
    /// and repeated calls can see values that changed in between.
    /// </summary>
    public static class ObrotroProductsInfos
    {

        #region Common Properties

        /// <summary>
        /// Gets the Obrotro Xen App installation location.
        /// </summary>
        public static string CxaInstallLocation
        {
            get
            {
                // Each GetValue is guarded by an OpenSubKey test because Registry.GetValue returns
                // null when the key itself is absent, and calling ToString on that null would
                // throw. The string.Empty default only covers a missing value under a key that
                // exists.
                try
                {
                    var xaInstallLocation = string.Empty;
                    if (GetSysInfos.isX64())
                    {
                        // On 64-bit, the CtxHSTP install key under Wow6432Node is read first. The
                        // IMA control key is read only when that gives an empty result, so a
                        // non-empty CtxHSTP location always wins.
                        if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Obrotro\CtxHSTP\Install") != null)
                        {
                            xaInstallLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Obrotro\CtxHSTP\Install", "Location", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(xaInstallLocation) &&
                            Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro\IMA") != null)
                        {
                            xaInstallLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Obrotro\IMA",
                                "Location", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro\IMA") != null)
                    {
                        xaInstallLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Obrotro\IMA",
                            "Location", string.Empty).ToString();
                    }

                    return xaInstallLocation;
                }
                catch (Exception)
                {
                    // Any exception, such as a denied registry read, gives an empty string, so a
                    // caller sees the same result for a failed read as for a product that is not
                    // installed.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro XenApp farm name.
        /// </summary>
        public static string CxaFarmName
        {
            get
            {
                try
                {
                    var farmName = string.Empty;

                    if (GetSysInfos.isX64())
                    {
                        // The lookup order is the IMA key under Wow6432Node, then the native IMA
                        // key. Later, on either architecture, the DesktopAgent key is read.
                        if (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrotro\IMA") != null)
                        {
                            farmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Obrotro\IMA", "FarmName", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(farmName) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\IMA") != null)
                        {
                             farmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\IMA", "FarmName", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\IMA") != null)
                    {
                        farmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\IMA", "FarmName", string.Empty).ToString();
                    }

                    // This last-resort DesktopAgent read runs on both architectures once the IMA
                    // keys gave nothing. For example, a machine with only DesktopAgent\FarmName
                    // set returns that value.
                    if (string.IsNullOrEmpty(farmName) && (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null))
                    {
                        farmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "FarmName", string.Empty).ToString();
                    }

                    return farmName;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro XenApp zone name.
        /// </summary>
        public static string CxaZoneName
        {
            get
            {
                try
                {
                    var zoneName = string.Empty;

                    if (GetSysInfos.isX64())
                    {
                        if (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrotro\IMA") != null)
                        {
                            // The zone comes from the value named "Site Name", with a space, in
                            // the same IMA keys the farm name uses. Unlike CxaFarmName, there is
                            // no DesktopAgent fallback, so a machine without IMA keys gets an
                            // empty string.
                            zoneName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Obrotro\IMA", "Site Name", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(zoneName) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\IMA") != null)
                        {
                            zoneName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\IMA", "Site Name", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\IMA") != null)
                    {
                        zoneName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\IMA", "Site Name", string.Empty).ToString();
                    }
                    return zoneName;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro XenConvert installation location.
        /// </summary>
        public static string XenConvertInstallLocation
        {
            get
            {
                try
                {
                    var xcInstallLocation = string.Empty;

                    if (GetSysInfos.isX64())
                    {
                        // The result is the InstallDir value of the ProfileManAgent key, read from
                        // the 32-bit view first on 64-bit systems and from the native key
                        // otherwise.
                        if (Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Obrotro\ProfileManAgent") != null)
                        {
                            xcInstallLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Obrotro\ProfileManAgent", "InstallDir", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(xcInstallLocation) && Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\ProfileManAgent") != null)
                        {
                            xcInstallLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\ProfileManAgent", "InstallDir", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\ProfileManAgent") != null)
                    {
                        xcInstallLocation = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\ProfileManAgent", "InstallDir", string.Empty).ToString();
                    }
                    return xcInstallLocation;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro provisionning services installation location.
        /// </summary>
        public static string PvsInstallLocation
        {
            get
            {
                try
                {
                    var pvsInstallLoc = string.Empty;
                    // No architecture test is made here. The ProvisioningServices key is read
                    // first on any system, and ProvisioningDevices only when that gives an empty
                    // string.
                    if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\ProvisioningServices") != null)
                    {
                        pvsInstallLoc = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\ProvisioningServices", "InstallDir", string.Empty).ToString();
                    }

                    if (string.IsNullOrEmpty(pvsInstallLoc) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\ProvisioningDevices") != null)
                    {
                        pvsInstallLoc = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\ProvisioningDevices", "InstallDir", string.Empty).ToString();
                    }

                    return pvsInstallLoc;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro Content exchange store data path.
        /// </summary>
        public static string CesDataPath
        {
            get
            {
                try
                {
                    var cesDataPath = string.Empty;
                    if (GetSysInfos.isX64())
                    {
                        if (Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\CES Storefront Service") != null)
                        {
                            // The result is the raw ImagePath value of the CES Storefront Service
                            // entry under Services, returned as stored; nothing here strips quotes
                            // or arguments from it.
                            cesDataPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\CES Storefront Service",
                                "ImagePath", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(cesDataPath) && Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\CES Storefront Service") != null)
                        {
                            cesDataPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\CES Storefront Service",
                                "ImagePath", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\CES Storefront Service") != null)
                    {
                        cesDataPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\CES Storefront Service",
                            "ImagePath", string.Empty).ToString();
                    }
                    return cesDataPath;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro Profile Management install location.
        /// </summary>
        public static string UpmInstallLocation
        {
            get
            {
                try
                {
                    var upmInstallLocation = string.Empty;
                    var upmInstallLocation1 = string.Empty;
                    var upmInstallLocation2 = string.Empty;

                    // Unlike the getters above, both the Wow6432Node and native UserProfileManager
                    // keys are read on every system with no architecture test. The Wow6432Node
                    // DisplayIcon wins whenever it is non-empty.
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Obrotro\UserProfileManager") != null)
                    {
                        upmInstallLocation1 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Obrotro\UserProfileManager", "DisplayIcon", string.Empty).ToString();
                    }

                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\UserProfileManager") != null)
                    {
                        upmInstallLocation2 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\UserProfileManager", "DisplayIcon", string.Empty).ToString();
                    }

                    if (!string.IsNullOrEmpty(upmInstallLocation1))
                    {
                        upmInstallLocation = upmInstallLocation1;
                    }
                    else if (!string.IsNullOrEmpty(upmInstallLocation2))
                    {
                        upmInstallLocation = upmInstallLocation2;
                    }
                    // Quotes are removed first, so the length used on the next line counts only
                    // the path characters. For example, a 42-character quoted value becomes 40
                    // characters.
                    upmInstallLocation = upmInstallLocation.Replace("\"", string.Empty);
                    // Length - 22 is passed to MiscUtils.Left, so a 50-character value keeps its
                    // first 28. When neither key gives a value, Length is 0 and -22 is passed; if
                    // that throws, the catch below returns an empty string.
                    upmInstallLocation = MiscUtils.Left(upmInstallLocation, upmInstallLocation.Length - 22);
                    return upmInstallLocation;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro HDX MediaFusion File.
        /// </summary>
        public static string Mf20File
        {
            get
            {
                try
                {
                    var mf20File = string.Empty;
                    if (GetSysInfos.isX64())
                    {
                        if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Picadm2") != null)
                        {
                            // The file path is the picadm2ExePath value of the native Picadm2 key,
                            // which is the key checked on either architecture.
                            mf20File = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Picadm2",
                                "picadm2ExePath", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(mf20File) && Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Picadm2") != null)
                        {
                            mf20File = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Picadm2",
                                "picadm2ExePath", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Picadm2") != null)
                    {
                        mf20File = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Picadm2",
                            "picadm2ExePath", string.Empty).ToString();
                    }
                    return mf20File;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro HDX Real Time FIle.
        /// </summary>
        public static string RadeFile
        {
            get
            {
                try
                {
                    var radeFile = string.Empty;
                    if (GetSysInfos.isX64())
                    {
                        // On 64-bit, picadm2ExePath is read first from the Real-Time Audio
                        // Transport Extension key under WOW6432Node. The Picadm2 key is read when
                        // that gives an empty result.
                        if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Obrotro\HCwinST\Real-Time Audio Transport Extension") != null)
                        {
                            radeFile = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Obrotro\HCwinST\Real-Time Audio Transport Extension",
                                "picadm2ExePath", string.Empty).ToString();
                        }

                        if (string.IsNullOrEmpty(radeFile) && Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Picadm2") != null)
                        {
                            radeFile = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\Picadm2",
                                "picadm2ExePath", string.Empty).ToString();
                        }
                    }
                    else if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Picadm2") != null)
                    {
                        radeFile = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\ICA Client\Engine\Configuration\Advanced\Modules\radeICA",
                            "picadm2ExePath", string.Empty).ToString();
                    }
                    return radeFile;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the Obrotro Virtual Delivery Agent Version.
        /// </summary>
        /// <returns>CVA tail version.</returns>
        public static string GetXaVer()
        {
            try
            {
                // Starts empty, so if the DesktopAgent key is absent, the switch below matches
                // nothing and an empty string is returned.
                var xaVer = string.Empty;

                //get clean version string
                if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    xaVer = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "DisplayVersion", string.Empty).ToString();
                }
                // XAVersion is read only when DisplayVersion is missing or empty, and it comes
                // from the same DesktopAgent key.
                if (string.IsNullOrEmpty(xaVer) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    xaVer = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "XAVersion", string.Empty).ToString();
                }

                //translate version number to product name
                switch (xaVer)
                {
                    case "7.6":
                        xaVer = "MF 7.6";
                        break;
                    case "7.6.1000":
                        xaVer = "MF 7.6 FR1";
                        break;
                }

                return xaVer;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Obrotro Virtual Delivery Agent Version.
        /// </summary>
        /// <returns>CVA Version.</returns>
        public static string GetExactXaVer()
        {
            try
            {
                var xaVer = string.Empty;

                // DisplayVersion is returned exactly as stored, with no XAVersion fallback and no
                // renaming. XaMajorVersion parses this form.
                if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    xaVer = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "DisplayVersion", string.Empty).ToString();
                }

                return xaVer;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetXaEd()
        {
            try
            {
                var xaED = string.Empty;

                if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    // MajorVer is read from the native DesktopAgent key only, with no Wow6432Node
                    // lookup. A DWORD value comes back as an int and becomes its decimal text
                    // through ToString.
                    xaED = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "MajorVer", string.Empty).ToString();
                }
                return xaED;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetXdEd()
        {
            try
            {
                var xdEd = string.Empty;

                // This reads the same MajorVer value as GetXaEd. On 64-bit, though, the
                // VirtualDesktopAgent key under WOW6432Node is tried first.
                if (GetSysInfos.isX64())
                {
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent") != null)
                    {
                        xdEd = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent", "MajorVer", string.Empty).ToString();
                    }

                    if (string.IsNullOrEmpty(xdEd) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                    {
                        xdEd = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "MajorVer", string.Empty).ToString();
                    }
                }
                else if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    xdEd = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "MajorVer", string.Empty).ToString();
                }

                return xdEd;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetDesktopCatalogName()
        {
            try
            {
                // Starts as null rather than empty, because this getter reports "not found" with
                // null, unlike the string-returning getters above.
                string catalogName = null;

                using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent", false))
                {
                    if (key != null)
                    {
                        // The as cast turns a value that is not a string, such as a DWORD read
                        // back as an int, into null. That null sends the search on to the next
                        // key.
                        catalogName = key.GetValue("MachineCatalogName") as string;
                    }
                }

                    // The fallback runs only on null and on any architecture. An empty
                    // MachineCatalogName in DesktopAgent is returned as it is, and the Wow6432Node
                    // key is then not read.
                    if (catalogName == null)
                    {
                        using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Obrotro\VirtualDesktopAgent", false))
                        {
                            if (key != null)
                            {
                                catalogName = key.GetValue("MachineCatalogName") as string;
                            }
                        }
                }

                return catalogName;
            }
            catch
            {
            }

            // This line is reached only after an exception, because the try block returns on every
            // other path.
            return null;
        }

        /// <summary>
        /// Gets the Obrotro desktop delivery group name.
        /// </summary>
        /// <returns>Desktop Group Name</returns>
        public static string GetXdDesktopGroupName()
        {
            try
            {
                var xdDesktopGroupName = string.Empty;

                // DesktopGroupName is read in the same order as GetXdEd and GetXdFarmName: the
                // 32-bit VirtualDesktopAgent key first on 64-bit, then DesktopAgent.
                if (GetSysInfos.isX64())
                {
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent") != null)
                    {
                        xdDesktopGroupName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent", "DesktopGroupName", string.Empty).ToString();
                    }

                    if (string.IsNullOrEmpty(xdDesktopGroupName) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                    {
                        xdDesktopGroupName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "DesktopGroupName", string.Empty).ToString();
                    }
                }
                else if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    xdDesktopGroupName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "DesktopGroupName", string.Empty).ToString();
                }

                return xdDesktopGroupName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetXdFarmName()
        {
            try
            {
                var xdFarmName = string.Empty;

                if (GetSysInfos.isX64())
                {
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent") != null)
                    {
                        // The FarmName here comes from the desktop agent keys only. CxaFarmName
                        // reads the IMA keys first and turns to DesktopAgent only as a last
                        // resort.
                        xdFarmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent", "FarmName", string.Empty).ToString();
                    }

                    if (string.IsNullOrEmpty(xdFarmName) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                    {
                        xdFarmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "FarmName", string.Empty).ToString();
                    }
                }
                else if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\DesktopAgent") != null)
                {
                    xdFarmName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\DesktopAgent", "FarmName", string.Empty).ToString();
                }

                return xdFarmName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Obrotro Desktop VDA FMA Service Port where the service is listening.
        /// </summary>
        /// <returns></returns>
        public static string GetXdvdaPort()
        {
            try
            {
                // The port is returned as text, not a number. A DWORD value is read as an int and
                // becomes its decimal string, so 1234 becomes "1234".
                var xdvdaPort = string.Empty;

                if (GetSysInfos.isX64())
                {
                    if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent\Broker") != null)
                    {
                        xdvdaPort = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Obrotro\VirtualDesktopAgent\Broker", "FMASecureSvcListenPort", string.Empty).ToString();
                    }

                    // Check the old keys in place in case it was upgraded from 7.6 to 7.9+
                    if (string.IsNullOrEmpty(xdvdaPort) && Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\FMAPWallet") != null)
                    {
                        xdvdaPort = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\FMAPWallet", "FMASecureSvcListenPort", string.Empty).ToString();
                    }
                }
                else if (Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\FMAPWallet") != null)
                {
                    xdvdaPort = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Obrotro\FMAPWallet", "FMASecureSvcListenPort", string.Empty).ToString();
                }

                return xdvdaPort;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion
        /// <summary>
        /// This is the part of DisplayVersion before the first dot, so a two-digit major such as
        /// "10.x" gives 10. A part that is not a whole number gives 0, and so does an empty or
        /// missing version.
        /// </summary>
        public static int XaMajorVersion
        {
            get
            {
                var major = 0;
                // The empty check keeps Split from ever working on an empty version. A version
                // with no dot, such as "7", still parses to 7.
                if (!string.IsNullOrEmpty(GetExactXaVer()))
                { 
                    // GetExactXaVer is called again for the parse, so the registry is read twice.
                    // For example, "7.6.1000" splits to "7" and gives 7. A failed TryParse leaves
                    // major at 0.
                    int.TryParse(GetExactXaVer().Split('.')[0], out major);
                }
                return major;
            }
        }

        /// <summary>
        /// Gets the Obrotro Xen Desktop session information.
        /// </summary>
        /// <param name="sessionInfoName"></param>
        /// <returns>session info name.</returns>
        public static string GetXdSessionInfo(string sessionInfoName)
        {
            // There is no try block here, so registry exceptions reach the caller, unlike the
            // getters above. The using block disposes the opened key.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro\Thinwire"))
            {
                if (key != null)
                {
                    // GetValue without a default returns null for a missing value. Any other type
                    // is turned into text with ToString, so a DWORD comes back as its decimal
                    // string.
                    var val = key.GetValue(sessionInfoName);
                    if (val != null)
                    {
                        return val.ToString();
                    }
                }
            }

            // An empty string is returned both when the Thinwire key is absent and when the named
            // value is missing.
            return string.Empty;
        }

        /// <summary>
        /// Gets the Obrotro Xen Desktop session information from a particular session (according to sessionId).
        /// </summary>
        /// <param name="sessionInfoName">Name of the session info property to get.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <returns></returns>
        public static string GetXdSessionInfo(string sessionInfoName, int sessionId)
        {
            // Each session has its own key, named Thinwire- followed by the id. For example,
            // session 2 reads Thinwire-2.
            using (var key = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Control\Obrotro\Thinwire-{0}", sessionId)))
            {
                if (key != null)
                {
                    var val = key.GetValue(sessionInfoName);
                    if (val != null)
                    {
                        return val.ToString();
                    }
                }
                else
                {
                    // A missing session key gives the same empty string as a missing value under
                    // an existing key.
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client machine name.
        /// </summary>
        public static string XdClientName()
        {
            // Each parameterless wrapper reads the shared Thinwire key. Its overload that takes a
            // session id reads that session's key instead, with the same value name.
            return GetXdSessionInfo(@"ClientName");
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client machine ip address.
        /// </summary>
        public static string XdClientAddress()
        {
            return GetXdSessionInfo(@"ClientAddress");
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client machine name from a particular session.
        /// </summary>
        public static string XdClientName(int sessionId)
        {
            return GetXdSessionInfo(@"ClientName", sessionId);
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client machine ip address from a particular session.
        /// </summary>
        public static string XdClientAddress(int sessionId)
        {
            return GetXdSessionInfo(@"ClientAddress", sessionId);
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client published resource name.
        /// </summary>
        public static string XdPublishedName()
        {
            // The published resource name is taken from the FullScreenDesktop value.
            return GetXdSessionInfo(@"FullScreenDesktop");
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client published resource name from a particular session.
        /// </summary>
        public static string XdPublishedName(int sessionId)
        {
            return GetXdSessionInfo(@"FullScreenDesktop", sessionId);
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client Initial Program name.
        /// </summary>
        /// <returns></returns>
        public static string XdInitialProgram()
        {
            return GetXdSessionInfo(@"InitialProgram");
        }

        /// <summary>
        /// Gets the obrotro desktop-connected client Initial Program name from a particular session.
        /// </summary>
        public static string XdInitialProgram(int sessionId)
        {
            return GetXdSessionInfo(@"InitialProgram", sessionId);
        }


        /// <summary>
        /// Gets the client OS from a particular session id.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <returns></returns>
        public static RdsHelper.ClientRemoteOs GetXdUserClientOs(int sessionId)
        {
            // ClientId must be stored as whole-number text. A missing value, an absent session key
            // or text such as "abc" skips the lookup.
            var clientId = GetXdSessionInfo("ClientId", sessionId);
            if (!string.IsNullOrEmpty(clientId) && int.TryParse(clientId, out var id))
            {
                // The parsed id is handed to RdsHelper.GetCurrentUserClientOsFromId, which turns
                // it into a ClientRemoteOs value.
                return RdsHelper.GetCurrentUserClientOsFromId(int.Parse(clientId));
            }

            // The literal 0 converts to the enum's zero value, which is what callers get when no
            // usable ClientId exists.
            return 0;
        }


        /// <summary>
        /// Gets the client OS from the current session id.
        /// </summary>
        /// <returns></returns>
        public static RdsHelper.ClientRemoteOs GetXdUserClientOs()
        {
            // This works like the session overload but reads ClientId from the shared Thinwire
            // key.
            var clientId = GetXdSessionInfo("ClientId");
            if (!string.IsNullOrEmpty(clientId) && int.TryParse(clientId, out var id))
            {
                return RdsHelper.GetCurrentUserClientOsFromId(int.Parse(clientId));
            }

            return 0;
        }
    }
}
