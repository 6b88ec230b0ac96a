using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Obrotro.Wem.Common.Data.Sqlite;
using System.Security;

namespace Obrotro.Wem.Common.Data.Agent.Sqlite
{
    public class AgentSqliteHelper : IAgentCacheHelper
    {
        private readonly ILogger _logger;
        private static readonly object _agentSqliteHelperLock = new object();
        /// <summary>
        /// Volatile ensures that a thread reading the field without the lock sees a fully published
        /// instance.
        /// </summary>
        private static volatile AgentSqliteHelper _instance = null;
        /// <summary>
        /// These keys name the tables in the cache and local databases. The sync client reads the
        /// same names, so changing them on one side only would break sync.
        /// </summary>
        internal static string CacheDbKey() { return "agent_cache"; } // This is used by broker_agent SyncClient, should not be changed
        internal static string LocalDbKey() { return "local_database"; } // This is used by broker_agent SyncClient, should not be changed

        public enum AgentSqliteDb
        {
            AgentCache, LocalDatabase
        }

        private readonly string _baseDir;
        private string _pkey;
        public AgentSqliteHelper(ILogger logger)
        {
            _logger = logger;
            string actualBaseDir = null;
            try
            {
                // fetch agent sqlite base folder from agent control regkey
                using (RegistryKey agentCtrl = Registry.LocalMachine.OpenSubKey(VuemValues.AgentControlKey))
                {
                    if (agentCtrl == null)
                        throw new ArgumentNullException();

                    var baseDir = (string)agentCtrl.GetValue("BrokerAgentPath");
                    if (!String.IsNullOrWhiteSpace(baseDir))
                    {
                        baseDir = baseDir.Trim();
                        // A path that ends at the BrokerAgent folder is redirected to its Data
                        // subfolder. Any other path is used as given.
                        if (baseDir.EndsWith(@"\BrokerAgent", StringComparison.OrdinalIgnoreCase))
                            baseDir = baseDir + @"\Data";
                        // The path is normalised to an absolute form. An invalid path throws, and
                        // the catch falls back to the default folder.
                        actualBaseDir = new DirectoryInfo(baseDir).FullName;
                    }
                }
            }
            catch
            {
                // Any failure reading the registry, including missing access rights, falls back to
                // the folder under the application base directory.
                actualBaseDir = null;
            }

            // The application base directory also locates the sync client executable, so it is
            // kept even when the registry supplies the data folder.
            _baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // The data folder must be set before the folder is created, because every database
            // path is derived from it.
            SetAgentSqliteBaseDir(actualBaseDir ?? Path.Combine(_baseDir, @"Obrotro\WEM\Agent\Data"));
            // A failure to create the folder is logged and returns false. It does not stop
            // construction.
            CreateAgentLocalDatabasesFolder();
        }

        public static AgentSqliteHelper Instance
        {
            get
            {
                // Callers must run Initialize first. Until then, reading this property throws
                // instead of returning null.
                return _instance ?? throw new ArgumentNullException("AgentSqliteHelper is not initialized yet");
            }
        }

        /// <summary>
        /// Only the first call creates the instance. Later calls keep it and ignore their logger.
        /// </summary>
        public static void Initialize(ILogger logger)
        {
            if (_instance == null)
            {
                // The check is repeated inside the lock so that two threads racing past the outer
                // check still create only one instance.
                lock (_agentSqliteHelperLock)
                {
                    if (_instance == null)
                    {
                        _instance = new AgentSqliteHelper(logger);
                    }
                }
            }
        }

        /// <summary>
        /// The base folder where all Db files are saved
        /// </summary>
        public string AgentSqliteBaseDir
        {
            get
            {
                return _pkey;
            }
        }

        private void SetAgentSqliteBaseDir(string value)
        {
            _pkey = value;
        }

        /// <summary>
        /// File path to the agent local sqlite db, which contains data that will be inherited by the next instance
        /// </summary>
        public string AgentLocalDbFilePath
        {
            get
            {
                return Path.Combine(AgentSqliteBaseDir, @"AgentLocal.db");
            }
        }

        /// <summary>
        /// File path to the agent cache sqlite db, will be removed after every reboot
        /// </summary>
        public string AgentCacheFilePath
        {
            get
            {
                return Path.Combine(AgentSqliteBaseDir, @"AgentCache.db");
            }
        }

        /// <summary>
        /// The agent cache is valid and initialized
        /// </summary>
        public bool IsAgentCacheReady
        {
            get
            {
                // This is true only when the cache file exists and holds a parsable sync
                // timestamp. A file that exists without that value reports false.
                return GetAgentCacheLastSyncTime() != null;
            }
        }

        /// <summary>
        /// File path to the agent cache file exsits
        /// </summary>
        public bool AgentCacheExists
        {
            get
            {
                return File.Exists(AgentCacheFilePath);
            }
        }

        /// <summary>
        /// The local database file has been created
        /// </summary>
        public bool AgentLocalDbExists
        {
            get
            {
                return File.Exists(AgentLocalDbFilePath);
            }
        }

        /// <summary>
        /// Path to the agent sqlite sync client
        /// </summary>
        public string AgentCacheSyncClientPath
        {
            get
            {
                return Path.Combine(_baseDir, @"Obrotro\WEM\Agent\BrokerAgentSyncClient.exe");
            }
        }

        /// <summary>
        /// Create the cache data provider for sqlite cache.
        /// </summary>
        /// <returns>The data provider for sqlite cache</returns>
        public AgentCacheDataProvider CreateCacheDataProvider(long siteId)
        {
            return new AgentCacheDataProvider(_logger, siteId, AgentCacheFilePath, CacheDbKey());
        }

        /// <summary>
        /// Create a sqlite sync client helper
        /// </summary>
        /// <param name="brokerServer">The server name of broker controller</param>
        /// <param name="syncPort">The tcp port for sqlite serve to bind</param>
        /// <param name="agentHardwareId">The hardware id of current agent</param>
        public SyncClientHelper CreateOnPremSyncHelper(bool debugMode, string brokerServer, string syncPort, string agentHardwareId)
        {
            // Checking before building the options makes a missing client fail here, rather than
            // later when the process is started.
            if (!File.Exists(AgentCacheSyncClientPath))
            {
                throw new FileNotFoundException("Agent cache sqlite sync client not found");
            }

            // Only the server name is validated. A null syncPort throws NullReferenceException
            // when the options are built.
            if (string.IsNullOrEmpty(brokerServer))
            {
                throw new ArgumentException("The broker controller server name should be specified when using sqlite cache");
            }

            return new SyncClientHelper(_logger, debugMode)
            {
                ClientPath = AgentCacheSyncClientPath,
                Options = new Dictionary<string, string>
                {
                    { "--mode", "onprem" },
                    { "--connector", brokerServer },
                    { "--port", syncPort.ToString() },
                    { "--dbPath", AgentCacheFilePath },
                    { "--tableName", CacheDbKey() },
                    { "--hardwareId", agentHardwareId }
                }
            };
        }

        public SyncClientHelper CreateCloudSyncHelper(bool debugMode, string[] onlineConnectors, string proxyAddress, string agentHardwareId)
        {
            if (!File.Exists(AgentCacheSyncClientPath))
            {
                throw new FileNotFoundException("Agent cache sqlite sync client not found");
            }

            // A null or empty array is rejected. The accepted names are joined with commas into a
            // single option value.
            if (onlineConnectors == null || !onlineConnectors.Any())
            {
                throw new ArgumentException("No connector online, cannot sync agent cache from resource location");
            }

            return new SyncClientHelper(_logger, debugMode)
            {
                ClientPath = AgentCacheSyncClientPath,
                Options = new Dictionary<string, string>
                {
                    { "--mode", "cloud" },
                    { "--connector", String.Join(",", onlineConnectors) },
                    { "--proxy", proxyAddress ?? string.Empty },
                    { "--dbPath", AgentCacheFilePath },
                    { "--tableName", CacheDbKey() },
                    { "--hardwareId", agentHardwareId }
                }
            };
        }

        /// <summary>
        /// Unlike the overload above, this one takes no connector list and sends a fixed connector
        /// value.
        /// </summary>
        public SyncClientHelper CreateCloudSyncHelper(bool debugMode, string proxyAddress, string agentHardwareId)
        {
            if (!File.Exists(AgentCacheSyncClientPath))
            {
                throw new FileNotFoundException("Agent cache sqlite sync client not found");
            }

            return new SyncClientHelper(_logger, debugMode)
            {
                ClientPath = AgentCacheSyncClientPath,
                Options = new Dictionary<string, string>
                {
                    { "--mode", "cloud" },
                    { "--connector", String.Format("<Marker:Sector_{0}>", 2) },
                    { "ServiceKeyAuth", ((int)ServiceKeyAuthMode.FMATrustAuth).ToString() },
                    { "--proxy", proxyAddress ?? string.Empty },
                    { "--dbPath", AgentCacheFilePath },
                    { "--tableName", CacheDbKey() },
                    { "--hardwareId", agentHardwareId }
                }
            };
        }

        /// <summary>
        /// Get last sync time of agent cache, which is saved as utc kind, return null when cache sqlite db does not exist
        /// </summary>
        /// <returns>The utc date time when agent cache is last synchronized, or null if cache does not exist</returns>
        public DateTime? GetAgentCacheLastSyncTime()
        {
            try
            {
                if (AgentCacheExists)
                {
                    var cacheVal = GetAgentSqliteDbLocalValues(AgentSqliteDb.AgentCache);
                    // A missing "LastSyncTime" key or an unparsable value throws here, and
                    // the catch turns it into null. IsAgentCacheReady relies on that null.
                    var localTime = DateTime.Parse(cacheVal["LastSyncTime"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                    return localTime.ToUniversalTime();
                }
            }
            catch
            {
                // Ignore all exceptions
            }

            return null;
        }

        public string AgentCacheHardwareId
        {
            get
            {
                try
                {
                    if (AgentCacheExists)
                    {
                        var cacheVal = GetAgentSqliteDbLocalValues(AgentSqliteDb.AgentCache);
                        // The sync client stores the --hardwareId option it was given under this
                        // name.
                        return cacheVal["AgentHardwareId"];
                    }
                }
                catch
                {
                    // Ignore all exceptions
                }

                return null;
            }
        }

        /// <summary>
        /// Get whether current agent cache should be reused, which is proper when it is updated within twice of the synchronization interval.
        /// </summary>
        /// <returns>Whether current agent cache file should be reused</returns>
        public bool IsAgentCacheValidAndUpdated(string agentHardwareId, int agentCacheRefreshInterval)
        {
            try
            {
                if (!AgentCacheExists)
                {
                    return false;
                }

                // Get the last synchronized hardware id, when it is different than current, it means connector may be changed
                var cacheVal = GetAgentSqliteDbLocalValues(AgentSqliteDb.AgentCache);
                var lastSyncHardwareId = cacheVal["AgentHardwareId"];
                // The stored timestamp is written as UTC without a zone and converted back to UTC, so
                // the freshness checks below compare UTC against UTC. A missing key or an
                // unparsable value throws, and the catch below turns that into false.
                var lastSyncTimestamp = DateTime.Parse(cacheVal["LastSyncTime"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();

                // The hardware id is compared without regard to case. A null id on either side
                // matches only another null.
                if (!string.Equals(agentHardwareId, lastSyncHardwareId, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                // A timestamp in the future cannot be trusted as a sync time, so the cache is
                // rejected rather than treated as fresh.
                if (lastSyncTimestamp > DateTime.UtcNow)
                {
                    return false;
                }

                // The cache counts as fresh only while its age stays within twice the refresh
                // interval, which is taken in minutes. For example, an interval of 15 allows a
                // last sync up to 30 minutes ago; at 31 minutes the cache is rejected. An interval
                // of zero or less rejects any cache older than the present moment.
                if (DateTime.UtcNow - lastSyncTimestamp > TimeSpan.FromMinutes(2 * agentCacheRefreshInterval))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                // Ignore all exceptions
            }

            return false;
        }

        /// <summary>
        /// Create local database provider
        /// </summary>
        /// <returns>The local database provider that can be used to query and insert data</returns>
        public AgentLocalDatabaseProvider CreateLocalDatabaseProvider()
        {
            return new AgentLocalDatabaseProvider(_logger, AgentLocalDbFilePath, LocalDbKey());
        }

        /// <summary>
        /// Create folder that contains the sqlite files to be cached and also share between instances
        /// </summary>
        public bool CreateAgentLocalDatabasesFolder()
        {
            try
            {
                // CreateDirectory also builds any missing parent folders. The existence check only
                // skips a redundant call.
                if (!Directory.Exists(AgentSqliteBaseDir))
                {
                    Directory.CreateDirectory(AgentSqliteBaseDir);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.AddException(MiscUtils.GetFuncName(), ex.ToString());
                _logger.AddException(MiscUtils.GetFuncName(), "Create agent local database folder at " + AgentSqliteBaseDir);
            }

            return false;
        }

        /// <summary>
        /// Remove the cache sqlite db file
        /// </summary>
        public bool RemoveAgentCache()
        {
            try
            {
                // A file that is already absent counts as success. False means only that the
                // delete threw, for example because the file is locked.
                if (File.Exists(AgentCacheFilePath))
                {
                    File.Delete(AgentCacheFilePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), "Remove Agent Cache throw exception: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Remove the local sqlite db file
        /// </summary>
        public bool RemoveAgentLocalDb()
        {
            try
            {
                // A file that is already absent counts as success. False means only that the
                // delete threw.
                if (File.Exists(AgentLocalDbFilePath))
                {
                    File.Delete(AgentLocalDbFilePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.AddWarning(MiscUtils.GetCodePath(), "Remove Agent local db throw exception: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Read values from agent sqlite table
        /// </summary>
        public Dictionary<string, string> GetAgentSqliteDbLocalValues(AgentSqliteDb db)
        {
            // Any value other than AgentCache reads the local database.
            if (db == AgentSqliteDb.AgentCache)
            {
                return CacheUtility.GetSqliteLocalValues(AgentCacheFilePath, CacheDbKey());
            }

            return CacheUtility.GetSqliteLocalValues(AgentLocalDbFilePath, LocalDbKey());
        }

        /// <summary>
        /// Update values in agent sqlite table
        /// </summary>
        public void SetAgentSqliteDbLocalValues(AgentSqliteDb db, Dictionary<string, string> valueDict)
        {
            // Any value other than AgentCache writes to the local database.
            if (db == AgentSqliteDb.AgentCache)
            {
                CacheUtility.SetSqliteLocalValues(AgentCacheFilePath, CacheDbKey(), valueDict);
            }
            else
            {
                CacheUtility.SetSqliteLocalValues(AgentLocalDbFilePath, LocalDbKey(), valueDict);
            }
        }
    }
}
