/*
 * Checks whether the agent broker service can be reached, and manages the agent's local database
 * files. A broker check runs a client open/close attempt on a separate task and waits up to a
 * configured timeout, with an optional network-availability check in front. File paths come from a
 * cache root: either a machine registry value named LocalCacheLocation or the component path with
 * a _cache suffix. The Create methods copy template database files there and set access rules for
 * the built-in Users group. The connection-string methods put those file paths into connection
 * string templates from VuemValues.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dravenor.Common.Data.Agent;
using Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration
{
    public class ConfigurationDataSourcesHelper
    {
        /// <summary>
        /// Logger supplied by the caller, used for the warnings, events and exceptions written by
        /// this class.
        /// </summary>
        private readonly ILogger Log;
        /// <summary>
        /// Reads the LocalCacheLocation machine registry value each time a cache path is built, so
        /// a change to that value affects the next path computed.
        /// </summary>
        private readonly SettingsHelper    SettingHelper;

        public ConfigurationDataSourcesHelper(ILogger logger)
        {
            Log = logger;
            SettingHelper = new SettingsHelper();
        }


        /// <summary>
        /// Returns true only when the broker answered within the timeout. Unless skipNetworkCheck
        /// is set, an offline machine returns false at once without contacting the broker. In debug
        /// mode the finally block logs the outcome on every return, and the offline path is logged
        /// as no connection available.
        /// </summary>
        public bool CheckBrokerSvcConnection(string brokerSvcName, string brokerSvcPort, bool isDebug,
            bool skipNetworkCheck = false)
        {
            var brokerAvailable = false;

            try
            {
                if (!skipNetworkCheck) // To avoid double check because it was done out of side
                    if (!NetworkStatus.IsAvailable)
                    {
                        if (isDebug)
                            Log.AddWarning(MiscUtils.GetCodePath(), "Machine currently offline.");

                        return false;
                    }

                brokerAvailable = CheckAgentBrokerServiceClientASync(brokerSvcName, brokerSvcPort, isDebug);

                return brokerAvailable;
            }
            finally
            {
                if (!brokerAvailable)
                {
                    if (isDebug)
                        Log.AddException(MiscUtils.GetCodePath(), "No broker Service connection available.");
                }
                else
                {
                    if (isDebug)
                        Log.AddEvent(MiscUtils.GetCodePath(), "Broker Service connection succeeded.");
                }
            }
        }

        /// <summary>
        /// Runs CheckAgentBrokerServiceClient on a long-running task, so a broker that does not
        /// respond blocks the caller for at most VuemValues.AgentBrokerServiceTimeoutValue
        /// milliseconds. The continuation writes the check task's exceptions to debug output. The
        /// wait is on that continuation, so a faulted check still completes the wait and yields
        /// false through result.
        /// </summary>
        public bool CheckAgentBrokerServiceClientASync(string brokerSvcName, string brokerSvcPort, bool isDebug)
        {
            var result      = false;
            var cancelationSource = new CancellationTokenSource();
            var task = Task.Factory.StartNew(
                    () => result = CheckAgentBrokerServiceClient(brokerSvcName, brokerSvcPort, isDebug),
                    cancelationSource.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default
                )
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        foreach (var ex in t.Exception.InnerExceptions)
                        {
                            if (ex is COMException || ex is OutOfMemoryException)
                            {
                                Debug.WriteLine("MS_Kernel_PS_EXCEPTION C# 0x80070005: " + ex.Message);
                            }
                            else
                            {
                                if (ex != null)
                                {
                                    Debug.WriteLine(ex);
                                }
                            }
                        }
                    }
                }, cancelationSource.Token);

            // Wait returns false on timeout; the check task may then still be running and may
            // later write result, which is no longer read.
            var ok = task.Wait(TimeSpan.FromMilliseconds(VuemValues.AgentBrokerServiceTimeoutValue));

            if (!ok)
            {
                Log.AddWarning(MiscUtils.GetCodePath(), "CheckAgentBrokerServiceClientASync took longer than expected and was canceled.");
                // The status checked is that of the continuation returned by ContinueWith, not
                // that of the check task itself.
                if (task.Status == TaskStatus.Running)
                {
                    cancelationSource.Cancel(false);
                }
            }

            // Trace: a check that succeeds in time gives true && true; a timeout gives false
            // whatever result holds; a thrown exception leaves result false.
            return ok && result;
        }

        /// <summary>
        /// Treats the broker as reachable when an AgentBrokerClient set up with the service name
        /// and port opens and closes without throwing; any exception means false. In debug mode the
        /// exception and each nested inner exception are logged, outermost first, as type and
        /// message.
        /// </summary>
        public bool CheckAgentBrokerServiceClient(string brokerSvcName, string brokerSvcPort, bool isDebug)
        {
            try
            {
                var agentBroker = new AgentBrokerClient(Log)
                {
                    ServiceName = brokerSvcName,
                    ServicePort = brokerSvcPort
                };
                agentBroker.Open();
                agentBroker.Close();
                return true;
            }
            catch (Exception ex)
            {
                if (isDebug)
                {
                    Log.AddException(MiscUtils.GetCodePath(), string.Format("{0} {1}", ex.GetType(), ex.Message));

                    var innerEx = ex.InnerException;
                    while (innerEx != null)
                    {
                        Log.AddException(MiscUtils.GetCodePath(), string.Format("{0} {1}", innerEx.GetType(), innerEx.Message));
                        innerEx = innerEx.InnerException;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Example: with no registry value and componentPath C:\Agent the root is C:\Agent_cache; a
        /// non-empty registry value is returned as is and componentPath is ignored.
        /// </summary>
        public string AgentCacheRoot(string componentPath)
        {
            var cacheLocation = SettingHelper.GetMachineSavedStringRegistryValue("LocalCacheLocation");
            if (!string.IsNullOrEmpty(cacheLocation)) return cacheLocation;
            return string.Format("{0}_cache", componentPath);
        }

        /// <summary>
        /// True when no LocalCacheLocation registry value is set, meaning the root is derived from
        /// the component path.
        /// </summary>
        public bool IsAgentCacheRootLocal(string componentPath)
        {
            var cacheLocation = SettingHelper.GetMachineSavedStringRegistryValue("LocalCacheLocation");

            return string.IsNullOrEmpty(cacheLocation);
        }

        public string AgentCacheLocalFile(string componentPath)
        {
            var cacheLocation = AgentCacheRoot(componentPath);
            return string.Format(@"{0}\LocalCache.db3", cacheLocation);
        }

        public string AgentDatabaseLocalFile(string componentPath)
        {
            var cacheLocation = AgentCacheRoot(componentPath);
            return string.Format(@"{0}\LocalAgentDatabase.db3", cacheLocation);
        }

        public bool CheckCacheExistence(string componentPath)
        {
            return File.Exists(AgentCacheLocalFile(componentPath));
        }

        public bool CheckLocalDatabaseExistence(string componentPath)
        {
            return File.Exists(AgentDatabaseLocalFile(componentPath));
        }

        /// <summary>
        /// The file counts as initialized only when its size in whole kilobytes, by integer
        /// division, exceeds 100: 102400 bytes gives 100 and false, 103424 bytes gives 101 and
        /// true.
        /// </summary>
        public bool IsCacheInitialized(string componentPath)
        {
            var cacheFile = AgentCacheLocalFile(componentPath);
            if (!File.Exists(cacheFile)) return false;
            var fi = new FileInfo(cacheFile);
            return fi.Length / 1024 > 100;
        }

        /// <summary>
        /// Seeds the cache file from the {componentPath}_agent.db3 template. The copy passes false,
        /// false, so Users get Deny entries for read and write on the new file. An existing cache
        /// file is left untouched and counts as success.
        /// </summary>
        public bool CreateLocalCacheDatabase(string componentPath)
        {
            var copynfrom = string.Format("{0}_agent.db3", componentPath);
            var copynto = AgentCacheLocalFile(componentPath);

            return (CreatePath(componentPath) && CopyFile(copynfrom, copynto, false, false));
        }

        /// <summary>
        /// Works like CreateLocalCacheDatabase, but the template is LocalAgentDatabase.db3 inside
        /// componentPath and the target is the file of the same name under the cache root.
        /// </summary>
        public bool CreateAgentLocalDatabase(string componentPath)
        {
            var copynfrom = string.Format(@"{0}\LocalAgentDatabase.db3", componentPath);
            var copynto = AgentDatabaseLocalFile(componentPath);

            return (CreatePath(componentPath) && CopyFile(copynfrom, copynto, false, false));
        }

        /// <summary>
        /// Copies VUEMTestDatabase.sdf from componentPath to destinationPath with Users allowed to
        /// read and write. This path skips CreatePath, so a missing destination directory makes
        /// File.Copy throw, which is logged and returns false.
        /// </summary>
        public bool CreateLocalTestDabase(string componentPath, string destinationPath)
        {
            var destPath = string.Format(@"{0}\VUEMTestDatabase.sdf", destinationPath);
            var cpFrom = string.Format(@"{0}\VUEMTestDatabase.sdf", componentPath);

            return CopyFile(cpFrom, destPath, true, true);
        }

        /// <summary>
        ///     Copy a file from a source to a destination.
        /// </summary>
        /// <param name="pathFrom">The path of file to be copied</param>
        /// <param name="pathTo">Path of file to copy the file to</param>
        /// <returns>
        ///     False if anything unexpected happens while copying.
        ///     True otherwise.
        /// </returns>
        private bool CopyFile(string pathFrom, string pathTo, bool allowReadAccess, bool allowWriteAccess)
        {
            // An existing destination returns true before any copy, so access rules are applied
            // only on the call that actually copies. If LockFile throws after a copy, false is
            // returned but the copied file stays, and later calls return true here.
            if (File.Exists(pathTo)) return true;

            try
            {
                File.Copy(pathFrom, pathTo);
                LockFile(pathTo, allowReadAccess, allowWriteAccess);
            }
            catch (Exception ex)
            {
                Log.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }


            return File.Exists(pathTo);
        }

        /// <summary>
        /// Adds two explicit entries for the built-in Users group, read-and-execute and write, each
        /// Allow or Deny by its flag, then writes them back to the file. Deny entries take
        /// precedence over Allow entries the group might otherwise get.
        /// </summary>
        private static void LockFile(string pathTo, bool allowReadAccess, bool allowWriteAccess)
        {
            IOHelper.RemoveReadOnlyAttribute(pathTo);

            // The group is identified by its well-known SID rather than a fixed name, then turned
            // into an account name through UserSidHelper.
            var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var usersName = UserSidHelper.GetNtAccountFromStringSid(usersSid.ToString());
            var fileSecurity = File.GetAccessControl(pathTo);
            fileSecurity.AddAccessRule(
                new FileSystemAccessRule(
                    usersName,
                    FileSystemRights.ReadAndExecute,
                    allowReadAccess ? AccessControlType.Allow : AccessControlType.Deny
                )
            );

            fileSecurity.AddAccessRule(
                new FileSystemAccessRule(
                    usersName,
                    FileSystemRights.Write,
                    allowWriteAccess ? AccessControlType.Allow : AccessControlType.Deny
                )
            );

            File.SetAccessControl(pathTo, fileSecurity);
        }

        /// <summary>
        /// Creates the cache root directory only when it comes from the registry; with the default
        /// root nothing is created and true is returned. A creation failure is logged and returns
        /// false, which stops the Create methods before any copy.
        /// </summary>
        private bool CreatePath(string componentPath)
        {
            if (IsAgentCacheRootLocal(componentPath)) return true;
            var cDir = AgentCacheRoot(componentPath);
            if (!Directory.Exists(cDir))
                try
                {
                    Directory.CreateDirectory(cDir);
                }
                catch (Exception ex)
                {
                    Log.AddException(MiscUtils.GetCodePath(), ex.Message);
                    return false;
                }

            return true;
        }

        /// <summary>
        ///     Utilities to path to cache local database (cache file)
        /// </summary>
        /// <param name="componentPath">Path of the component the cache belongs to</param>
        /// <returns>formatted path to the local cache</returns>
        public string GetSqlCeLocalCacheConnectionString(string componentPath)
        {
            // The greedy .* in the pattern makes the match run to the last sdf or db3 in the
            // template, and IgnoreCase lets the key match in any casing.
            var path = AgentCacheRoot(componentPath);
            if (string.IsNullOrEmpty(path)) return string.Empty;

            // The matched "Data Source=..." text, including the key, is replaced with the key and
            // the local cache file under the cache root.
            return Regex.Replace(
                VuemValues.LocalCacheClientConnectionStringTemplate,
                @"Data Source=(\\\\)?(.*sdf|.*db3)",
                m => string.Format("Data Source={0}", AgentCacheLocalFile(componentPath)),
                RegexOptions.IgnoreCase
            );
        }

        /// <summary>
        ///     Utilities to path to local database (database file)
        /// </summary>
        /// <param name="componentPath">Path of the component the local database belongs to</param>
        /// <returns>formatted path to the local database</returns>
        public string GetSqlCeLocalDatabaseConnectionString(string componentPath)
        {
            // Same substitution as the cache connection string, applied to the local agent
            // database template and file.
            var path = AgentCacheRoot(componentPath);
            if (string.IsNullOrEmpty(path)) return string.Empty;

            return Regex.Replace(
                VuemValues.LocalAgentDatabaseClientConnectionStringTemplate,
                @"Data Source=(\\\\)?(.*sdf|.*db3)",
                m => string.Format("Data Source={0}", AgentDatabaseLocalFile(componentPath)),
                RegexOptions.IgnoreCase
            );
        }

        /// <summary>
        ///     Utilities to path to local database (database file)
        /// </summary>
        /// <param name="tmpPath">Path where the local database is is located</param>
        /// <returns>formatted path to the local database</returns>
        public string GetSqlCeTestDatabaseConnectionString(string tmpPath)
        {
            // The whole match, Data Source= key included, is replaced by tmpPath as given. tmpPath
            // is read as a replacement pattern, so any $ sequence in it acts as a group
            // substitution. The pattern needs a backslash before a name ending in .sdf; a template
            // without one is returned unchanged.
            return Regex.Replace(
                VuemValues.LocalTestDatabaseClientConnectionStringTemplate,
                @"Data Source=(.*)(\\.*\.sdf)",
                tmpPath,
                RegexOptions.IgnoreCase
            );
        }
    }
}
