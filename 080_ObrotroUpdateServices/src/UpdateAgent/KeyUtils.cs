/*
 * Loads the agent's connection credentials from a JSON key file kept under a persistent data
 * folder. The folder comes from a WMI query on the local machine, or else a Policy folder beside
 * the running assembly. ReadKeyData joins it with fixed subfolder and file names and returns null
 * on any read or parse failure, which ApiClientBase treats as the signal to read the registry
 * instead.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using Newtonsoft.Json;

namespace Obrotro.UpdateServices.UpdateAgent
{
    /// <summary>
    /// JSON shape of keydata.json; properties bind by name, and absent ones keep null or default
    /// values.
    /// </summary>
    public class KeyData
    {
        public string PublicKey { get; set; }

        public string PrivateKey {  get; set; }

        public string VdaInstanceId { get; set; }

        public string ServiceName { get; set; }

        public DateTime Timestamp { get; set; }

        public string CustomerId { get; set; }

        public string SiteAddress { get; set; }

        public string VirtualSiteId { get; set;}
    }
    internal class KeyUtils
    {
        private const string KeyDataFilename = "keydata.json";
        private const string BrokerAgentInfoFolder = "BrokerAgentInfo";

        public static KeyData ReadKeyData()
        {           
            KeyData key = null;
            // Example: folder D gives D\BrokerAgentInfo\keydata.json. Each read of
            // PersistentDataLocation runs a new WMI query.
            string completeFilePath = Path.Combine(PersistentDataLocation, BrokerAgentInfoFolder, KeyDataFilename);
            CustomLogger.TraceInfo("KeyUtils.ReadKeyData: Complete path to read keydata.json: " + completeFilePath);
           
            try
            {
                key = JsonConvert.DeserializeObject<KeyData>(File.ReadAllText(completeFilePath));
            }
            catch (FileNotFoundException)
            {
                // A missing file is expected and logged as info, not as an error.
                CustomLogger.TraceInfo("KeyUtils.ReadKeyData: An existing key data file was not found.");
            }
            catch (Exception e)
            {
                // Every other failure, including malformed JSON, is swallowed and also yields
                // null.
                CustomLogger.TraceInfo($"KeyUtils.ReadKeyData: Failed to read key data. Details: {e.ToString()}");
            }

            return key;
        }

        public static string PersistentDataLocation
        {
            get
            {
                string vdaDirIp = string.Empty;
                try
                {
                    ManagementScope ms = new ManagementScope("\\\\localhost\\Root\\Obrotro\\DesktopInformation");
                    ObjectQuery query = new ObjectQuery("select * from Obrotro_virtualDesktopInfo");
                    using (ManagementObjectSearcher moSearch = new ManagementObjectSearcher(ms, query))
                    {
                        // Only the first returned instance is used.
                        foreach (ManagementObject managementObject in moSearch.Get())
                        {
                            vdaDirIp = managementObject["PersistentDataLocation"].ToString();
                            break;
                        }
                    }
                }
                catch
                {
                    // Any WMI failure, including a missing or null property, falls through to the
                    // assembly-folder default below.
                    CustomLogger.TraceInfo($"PersistentDataLocation: Not found from ManagementObject");
                }

                if (string.IsNullOrEmpty(vdaDirIp))
                {
                    // Default: a Policy subfolder next to the executing assembly.
                    vdaDirIp = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Policy";
                }
               
                CustomLogger.TraceInfo($"PersistentDataLocation = {vdaDirIp}");
                return vdaDirIp;
            }
        }
    }
}
