using System;
using System.Diagnostics;
using Dravenor.Utilities.Microsoft.RDS;
using Dravenor.Utilities.Microsoft.ProcessMgmt;
using Dravenor.Utilities.Microsoft.Windows.Win32APIs.ProcessMgmt;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// this class regroups lot of difference informaion about process in order to use them correctly and to identify properly the process.
    /// This will use all the generic informations provided by the upper class, but will provide informations like sid and name inside this class.
    /// It allows relying on those information and using the memory and the process file location.
    /// </summary>
    public class ProcessDetails
    {
        /// <summary>
        /// The agent service settings is used to store a reference on all the current agent service settings.
        /// </summary>
        private readonly IAgentServiceSettings _agentServiceSettings;
        /// <summary>
        /// the main process informations
        /// </summary>
        private readonly ProcessInfo _mainSampleInformations;
        /// <summary>
        /// process item informations
        /// </summary>
        private readonly ProcessFileInformations _fileInformations;
        /// <summary>
        /// process user informations
        /// </summary>
        private readonly ProcessUserInformations _userInformations;

        /// <summary>
        /// Initializes a new instance of the ProcessDetails class.
        /// </summary>
        /// <param name="agentServiceSettings">The agent service settings.</param>
        /// <param name="sample">The sample.</param>
        public ProcessDetails(IAgentServiceSettings agentServiceSettings, ProcessInfo sample)
        {
            // Store informations about app settings and process informations/
            _agentServiceSettings = agentServiceSettings;
            // The sample is stored before the lookups below run, because RetrieveProcessName and
            // CurrentProcessIsSystem later read it through this field.
            _mainSampleInformations = sample;

            // Try to retrieve, hopefully, the user , and the session Guid.
            var userSid = RetrieveProcessUserSid(_mainSampleInformations);
            var sessionGuid = RetrieveSessionGuid(_mainSampleInformations);
            // UserInformations has to exist before FetchInformations, because
            // CurrentProcessIsSystem reads UserSid from it.
            _userInformations = new ProcessUserInformations { SessionId = _mainSampleInformations.SessionId, UserSid = userSid, SessionGuid = sessionGuid };
            _fileInformations = new ProcessFileInformations();

            // Fetch informations about the user and the process using the special informations present in the user informations.
            if (string.IsNullOrEmpty(UserInformations.UserSid))
            {
                return;
            }

            FetchInformations();
        }

        /// <summary>
        /// Gets the file informations.
        /// </summary>
        public ProcessFileInformations FileInformations => _fileInformations;

        /// <summary>
        /// Gets the user informations.
        /// </summary>
        public ProcessUserInformations UserInformations => _userInformations;

        /// <summary>
        /// Retrieves the session unique identifier.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <returns></returns>
        private Guid RetrieveSessionGuid(ProcessInfo sample)
        {
            Guid guid;
            // If the session is not in the monitored sessions, TryGetValue sets guid to
            // Guid.Empty, and that value is what gets returned.
            _agentServiceSettings.SystemMonitoringValues.MonitoredSessions.TryGetValue(sample.SessionId, out guid);
            return guid;
        }

        /// <summary>
        /// Fetches file informations on the process.
        /// </summary>
        private void FetchInformations()
        {
            // Store the file name
            FileInformations.FileName = RetrieveProcessName();

            // Try to retrieve some specific file version informations
            var fileInformations = RetrieveFileInformations();

            // Store file version informations when possible
            FileInformations.ProductName = fileInformations == null || string.IsNullOrEmpty(fileInformations.ProductName) ? "???" : fileInformations.ProductName;
            // A missing or empty version field is replaced with "???". After this method runs,
            // none of these properties is null or empty.
            FileInformations.ProductVersion = fileInformations == null || string.IsNullOrEmpty(fileInformations.ProductVersion) ? "???" : fileInformations.ProductVersion;
            FileInformations.FileVersion = fileInformations == null || string.IsNullOrEmpty(fileInformations.FileVersion) ? "???" : fileInformations.FileVersion;
            FileInformations.Company = fileInformations == null || string.IsNullOrEmpty(fileInformations.CompanyName) ? "???" : fileInformations.CompanyName;
            FileInformations.Description = fileInformations == null || string.IsNullOrEmpty(fileInformations.FileDescription) ? "???" : fileInformations.FileDescription;
            FileInformations.IsSigned = IsFileSigned(FileInformations.FileName);
        }

        /// <summary>
        /// Gets version info for the process file.
        /// </summary>
        /// <returns></returns>
        /// <summary>
        /// Checks that the process file carries a signing certificate.
        /// </summary>
        private static bool IsFileSigned(string fileName)
        {
            try
            {
                return !string.IsNullOrEmpty(fileName) && System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(fileName) != null;
            }
            catch (Exception)
            {
                // unsigned, missing or unreadable file
                return false;
            }
        }

        private FileVersionInfo RetrieveFileInformations()
        {
            try
            {
                // If a valid filename was found, then return file informations
                if (!string.IsNullOrEmpty(FileInformations.FileName))
                {
                    // FileVersionInfo.GetVersionInfo throws for paths that are not found.
                    // Returning null from the catch lets the caller fill in placeholders instead
                    // of failing the whole sample.
                    return FileVersionInfo.GetVersionInfo(FileInformations.FileName);
                }
            }
            catch (Exception)
            {
            }
            // In all other case, just send null
            return null;
        }

        /// <summary>
        /// Retrieve process owner's user SID.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <returns>User SID</returns>
        private string RetrieveProcessUserSid(ProcessInfo sample)
        {
            var userName = RetrieveProcessUsername(sample);
            // If the username is present, normal case
            if (!string.IsNullOrEmpty(userName))
            {
                // The owner is resolved from the session's user name, not from the process token.
                // Every process in a session is attributed to that session's user.
                return _agentServiceSettings.RuntimeValues.GetSidFromItemsNamesDictionary(userName);
            }
            // In all other case, return an empty SID.
            return string.Empty;
        }

        /// <summary>
        /// Retrieve process owner's Username.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <returns>Username</returns>
        private string RetrieveProcessUsername(ProcessInfo sample)
        {
            try
            {
                // Any failure in the session lookup is turned into an empty name. The SID then
                // ends up empty, and the process is discarded.
                return RdsHelper.GetUsernameBySessionId(sample.SessionId, true);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Retrieve process absolute path (local path) like C:\Program Files (x86)\Google\Chrome\Application\chrome.exe .
        /// </summary>
        /// <returns>Process file name</returns>
        private string RetrieveProcessName()
        {
            // Fetch the file name with PID
            if (!CurrentProcessIsSystem())
            {
                // For processes that are not owned by SYSTEM, the full path is read from the PID.
                // What this returns for a process that has already exited isn't determined here.
                return ProcessUtilities.GetProcessFileName((uint)_mainSampleInformations.ProcessId);
            }

            // If the current process is system, check if this wasn't already fetched
            if (!_agentServiceSettings.SystemMonitoringValues.WellKnownProcessesPath.ContainsKey(_mainSampleInformations.ProcessName))
            {
                // A SYSTEM process with no configured path falls back to its bare name.
                // GetVersionInfo on that name will usually fail and produce the "???"
                // placeholders.
                return _mainSampleInformations.ProcessName;
            }
            // return the launch file name.
            return _agentServiceSettings.SystemMonitoringValues.WellKnownProcessesPath[_mainSampleInformations.ProcessName];
        }

        /// <summary>
        /// Determines whether the current process is maintained by Windows.
        /// </summary>
        /// <returns></returns>
        private bool CurrentProcessIsSystem()
        {
            // S-1-5-18 is the well-known LocalSystem SID. The comparison ignores case, and UserSid
            // is known to be non-empty here because of the check in the constructor.
            return UserInformations.UserSid.Equals("S-1-5-18", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
