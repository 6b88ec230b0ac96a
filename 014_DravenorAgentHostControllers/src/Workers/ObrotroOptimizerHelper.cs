using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using Dravenor.Utilities.Utils;

namespace Dravenor.Agent.Host.Controllers.Workers
{
    public static partial class ObrotroOptimizerHelper
    {
        /// <summary>
        /// Numeric values are fixed at 1 and 2; anything that stores or compares them as integers
        /// depends on these values staying the same.
        /// </summary>
        public enum TaskType
        {
            CentralScheduledTask = 1,
            SpecialTask= 2
        }

        /// <summary>
        /// Filled once by the static constructor and never changed afterwards, so reads need no
        /// locking.
        /// </summary>
        private static Dictionary<string, long> _osdictionary;

        static ObrotroOptimizerHelper()
        {
            InitializeHelper();
        }

        /// <summary>
        /// Gets the OS id.
        /// </summary>
        /// <param name="os">Windows DLL.</param>
        /// <returns></returns>
        public static long GetOsId(string os)
        {
            // Lookups are case-sensitive, so the name must match the key's casing exactly; null,
            // empty or unknown names give 0.
            if (!string.IsNullOrEmpty(os) && _osdictionary.ContainsKey(os))
            {
                return _osdictionary[os];
            }

            return 0L;
        }

        /// <summary>
        /// Initializes the helper.
        /// </summary>
        private static void InitializeHelper()
        {
            // Each value is a distinct power of two, so several ids can be OR-ed into one long and
            // tested with a bitwise AND; a new entry needs the next unused bit.
            _osdictionary = new Dictionary<string, long>
            {
                {"kernel32.dll", 1L},
                {"advapi32.dll", 2L},
                {"sfc.dll", 4L},
                {"samlib.dll", 8L},
                {"hal.dll", 16L},
                {"user32.dll", 32L},
                {"ole32.dll", 64L},
                {"msctf.dll", 128L},
                {"msxml6.dll", 256L},
                {"mshtml.dll", 512L},
                {"normaliz.dll", 1024L},
                {"wmiclnt.dll", 2048L},
                {"msutb.dll", 4096L},
                {"PlayToManager.dll", 8192L},
                {"UserDataService.dll", 16384L},
                {"TabBtnExt.dll", 32768L},
                {"AppSensePerf.dll", 65536L},
            };
        }

        /// <summary>
        /// Gets the agent operating system and build number
        /// </summary>
        /// <returns></returns>
        public static string GetAgentOSAndBuildNumber()
        {
            string os;
            var currentOs = GetWinProductName();
            var releasedId= GetWinReleasedId();
            os = null;
            if (!string.IsNullOrEmpty(currentOs))
            {
                // Takes the text after the word WIN and its following whitespace, stopping lazily
                // before whitespace plus "v", a hyphen or the end of the string. The match is
                // case-sensitive, so a product name without an uppercase WIN gives null.
                var osMatch = Regex.Match(currentOs, @"(?<=\bWIN\s+).+?(?=\s+v.|$|-)");
                if (osMatch.Success)
                {
                    // Only a lowercase " windows" is removed; other casings are kept.
                    var currentVersion = osMatch.Groups[0].Value.Replace(" windows", string.Empty);
                    if (!string.IsNullOrEmpty(releasedId)) { 
                        // GetWinInstallationType can return null when the value is missing, and
                        // string concatenation treats that as empty.
                        os = WINKeyWord + GetWinInstallationType()+currentVersion + WINVersionSpace + releasedId;
                    }
                    else
                    {
                        os = WINKeyWord + GetWinInstallationType() + currentVersion;
                    }
                }
            }
            return os;
        }

        /// <summary>
        /// Gets the agent operating system
        /// </summary>
        /// <returns></returns>
        public static string GetAgentOS()
        {
            var currentOs = GetWinProductName();
            string os = null;
            if (!string.IsNullOrEmpty(currentOs))
            {
                var osMatch = Regex.Match(currentOs, @"(?<=\bWIN\s+).+?(?=\s+v.|$|-)");
                if (osMatch.Success)
                {
                    os = osMatch.Groups[0].Value.Replace(" windows", string.Empty);
                }
            }

            return os;
        }

        /// <summary>
        /// Gets the Windows ReleaseId
        /// </summary>
        /// <returns></returns>
        public static string GetWinReleasedId()
        {
            // ReadRegistry already catches its own exceptions. This catch still covers the cast,
            // which throws if ReleaseId is stored as a non-string type.
            try
            {
                if (ReadRegistry(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", out var registryValue))
                {
                    return (string)registryValue;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the Windows ProductName
        /// </summary>
        /// <returns></returns>
        public static string GetWinProductName()
        {
            try
            {
                if (ReadRegistry(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", out var registryValue))
                {
                    // "as" gives null rather than throwing for a non-string value.
                    return registryValue as string;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the Windows Installation Type (Server Core or FULL)
        /// </summary>
        /// <returns></returns>
        public static string GetWinInstallationType()
        {
            try
            {
                if (ReadRegistry(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", out var registryValue))
                {
                    // Server Core ("Server Core") gives an empty string. Any other value gives the
                    // padded text that is placed between the keyword and the version.
                    return Convert.ToString(registryValue) == "Server Core" ? string.Empty : " Desktop Experience ";
                }

                // A missing InstallationType gives null, which differs from the empty string used
                // for "Server Core".
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the registry key
        /// </summary>
        /// <param name="subKey">The sub key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="registryValue">The registry value.</param>
        /// <returns></returns>
        private static bool ReadRegistry(string subKey, string keyName, out object registryValue)
        {
            registryValue = null;

            try
            {
                // Opened read-only. A missing key or a missing value both report false, so callers
                // cannot tell the two apart.
                using (var key = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    if (key == null)
                    {
                        return false;
                    }

                    registryValue = key.GetValue(keyName);

                    return registryValue != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the registry key
        /// </summary>
        /// <param name="subKey">The sub key.</param>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="keyValue">The key value.</param>
        private static void AddRegistry(string subKey, string keyName, string keyValue)
        {

            try
            {
                // Opened writable so that SetValue on an existing key succeeds.
                using (var key = Registry.LocalMachine.OpenSubKey(subKey, true))
                {
                    if (key == null)
                    {
                        // CreateSubKey returns a handle that is never disposed here. Failures such
                        // as access denied are swallowed by the empty catch, so writes can be lost
                        // silently.
                        Registry.LocalMachine.CreateSubKey(subKey).SetValue(keyName, keyValue);
                    }
                    else
                    {
                        key.SetValue(keyName, keyValue);
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the applied hash.
        /// </summary>
        /// <returns></returns>
        public static string GetAppliedHash()
        {
            try
            {
                if (ReadRegistry(@"SOFTWARE\Dravenor\Dravenor Agent\Obrotro UPM", "Applied Hash", out var hashKeyValue))
                {
                    return hashKeyValue as string;
                }

                return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the applied time.
        /// </summary>
        /// <returns></returns>
        public static string GetAppliedTime()
        {
            try
            {
                if (ReadRegistry(@"SOFTWARE\Dravenor\Dravenor Agent\Obrotro UPM", "Applied Time", out var appliedTime))
                {
                    return appliedTime as string;
                }

                return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the applied selected groups.
        /// </summary>
        /// <returns></returns>
        public static string GetAppliedSelectedGroups()
        {
            try
            {

                // The value is stored as a single string; its format is set by whoever calls
                // UpdateRegisty.
                if (ReadRegistry(@"SOFTWARE\Dravenor\Dravenor Agent\Obrotro UPM", "Selected Groups", out var selectedTime))
                {
                    return selectedTime as string;
                }

                return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// UTF-8 bytes hashed with SHA-256 and returned as Base64: 32 bytes always give a
        /// 44-character string. A null content throws.
        /// </summary>
        public static string ComputeSha256Hash(String content)
        {
            using (var sha256Hash = SHA256.Create())
            {
                var bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(content));
                // Convert byte array to string
                return Convert.ToBase64String(bytes);
            }
        }

        /// <summary>
        /// Keys are display names and values are ids. A repeated display name makes Add throw, as
        /// does a matching node without both child elements, or a missing file or bad XML.
        /// </summary>
        public static Dictionary<string, string> GetTemplateAllGroups(string filePath)
        {
            var allGroupsDictionary = new Dictionary<string, string>();

            // Open the file for reading
            using (StreamReader reader = new StreamReader(filePath))
            {
                // Read the content of the file into a string
                String content = reader.ReadToEnd();

                // Load the XML data from the string
                var doc = new XmlDocument();
                // LoadXml on the whole text means the entire file is read into memory first.
                doc.LoadXml(content);

                // Select all nodes with the xpath expression
                var nodes = doc.SelectNodes(GroupListQueryForTemplate);

                // Iterate through each selected node
                foreach (XmlNode node in nodes)
                {
                    allGroupsDictionary.Add(node[DisplayNameTag].InnerText, node[IdTag].InnerText);
                }
            }

            return allGroupsDictionary;
        }

        /// <summary>
        /// Updates the registry.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <param name="selectedGroups">The selected groups.</param>
        /// <param name="time">The time.</param>
        public static void UpdateRegisty(string hash,string selectedGroups,string time)
        {
            // The three values are written separately, not atomically. One write can fail silently
            // while the others succeed, leaving the stored markers inconsistent.
            AddRegistry(@"SOFTWARE\Dravenor\Dravenor Agent\Obrotro UPM", "Applied Hash", hash);
            AddRegistry(@"SOFTWARE\Dravenor\Dravenor Agent\Obrotro UPM", "Selected Groups", selectedGroups);
            AddRegistry(@"SOFTWARE\Dravenor\Dravenor Agent\Obrotro UPM", "Applied Time", time);
        }
    }
}
