/*
 * Runs a cached PowerShell script identified by its checksum and records the outcome as JSON. Run
 * calls InternalRun, which confirms the checksum stays inside the cache folder, picks a subfolder
 * by the service account the process runs as, re-hashes the stored script, optionally checks its
 * Authenticode signature, and executes it from the decoded work folder. Each failure has its own
 * negative code, and Run turns any of them, or an exception, into an error object. InternalRun
 * fills the Results object and the chosen subfolder name, and Run then writes Results to a .tmp
 * file beside the script.
 */
using Dravenor.Vuem.Common.Libraries;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Security.Principal;

namespace Obrotro.Wem.AgentUtility.ExecutableTask
{
    public class TaskRunner
    {
        /// <summary>
        /// Holds either the script output and exit code or, after a failure, a single error
        /// property; Run serializes whichever is present.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject Results = new Newtonsoft.Json.Linq.JObject();

        #region parameters
        public Options CommandOptions { get; set; }

        public int ReturnCode { get; set; }

        public string ErrorMessage { get; set; }
        /// <summary>
        /// Set only once the account is recognised, so a -2 result or an earlier -3 leaves it empty
        /// and Run writes no result file.
        /// </summary>
        private string folderNameWithPermission { get; set; }

        private static readonly string installDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        private static readonly string cacheFolder = ExecutableTaskConstants.SCRIPT_FILE_FINAL_FOLDER;
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns 0 on success, -2 for an unrecognised account, -3 for bad input, -4 for a
        /// checksum mismatch, -5 for a bad signature, -6 for script errors and -100 for any
        /// exception.
        /// </summary>
        public int Run()
        {
            try
            {
                ReturnCode = InternalRun();
            }
            catch (Exception e)
            {
                ReturnCode = -100;
                ErrorMessage = e.ToString();
            }

            // Any negative code replaces the accumulated results with only the error message.
            if (ReturnCode < 0)
            {
                Results = new JObject(new JProperty(ExecutableTaskConstants.TASK_RUNNER_ERROR_ATTR, ErrorMessage));
            }

            // The result file goes into the same account-specific folder as the script and is
            // named after the checksum with a .tmp suffix.
            if (string.IsNullOrEmpty(folderNameWithPermission) == false
                && Directory.Exists(Path.Combine(cacheFolder, CommandOptions.CheckSum, folderNameWithPermission)))
            {
                File.WriteAllText(Path.Combine(cacheFolder, CommandOptions.CheckSum, folderNameWithPermission, CommandOptions.CheckSum + ".tmp"),
                    JsonConvert.SerializeObject(Results,
                           new JsonSerializerSettings() { StringEscapeHandling = StringEscapeHandling.EscapeHtml, Formatting = Formatting.Indented }));
            }

            return ReturnCode;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Asks PowerShell for the file's Authenticode signature and accepts it only when the
        /// status is Valid. An empty result makes First throw, which Run reports as -100.
        /// </summary>
        private bool VerifyPowerShellScriptSignature(string path)
        {
            using (var runspaceInvoke = new RunspaceInvoke())
            {
                // Single quotes in the path are doubled so it stays one literal inside the
                // single-quoted PowerShell string.
                var signatureInfo = runspaceInvoke.Invoke("Get-AuthenticodeSignature '" + path.Replace("'", "''") + "'");

                //Signature status must be Valid.
                var status = signatureInfo.First().BaseObject as Signature;

                return status != null && (status.Status == SignatureStatus.Valid);
            }
        }

        /// <summary>
        /// Rejects checksums that resolve outside the cache folder. For example, with a cache
        /// folder C:\cache, "abc" resolves to C:\cache\abc and passes, while "..\x" resolves to
        /// C:\x and fails.
        /// </summary>
        private static bool IsWithinCacheFolder(string checkSum)
        {
            // The trailing separator keeps a sibling such as C:\cache2 from matching the prefix
            // C:\cache. An empty cache folder falls back to the current directory.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(cacheFolder) ? "." : cacheFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(Path.Combine(cacheFolder, checkSum));
            return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private int InternalRun()
        {
            // The containment check runs before the checksum is used in any path.
            if (string.IsNullOrEmpty(CommandOptions.CheckSum) || !IsWithinCacheFolder(CommandOptions.CheckSum))
            {
                this.ErrorMessage = "Invalid input, checksum: " + CommandOptions.CheckSum;
                return -3;
            }

            using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
            {
                // The account decides which script subfolder is used; an account outside these
                // three is refused.
                if (currentIdentity.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    folderNameWithPermission = ExecutableTaskConstants.SCRIPT_FOLDER_LOCAL_SYSTEM;

                    if(CommandOptions.VerifySignature != 1)
                    {
                        // LocalSystem always gets the signature check, whatever value the caller
                        // passed.
                        CommandOptions.VerifySignature = 1;
                    }     
                }
                else if (currentIdentity.User.IsWellKnown(WellKnownSidType.NetworkServiceSid))
                {
                    folderNameWithPermission = ExecutableTaskConstants.SCRIPT_FOLDER_NETWORK_SERVICE;
                }
                else if (currentIdentity.User.IsWellKnown(WellKnownSidType.LocalServiceSid))
                {
                    folderNameWithPermission = ExecutableTaskConstants.SCRIPT_FOLDER_LOCAL_SERVICE;
                }
                else
                {
                    this.ErrorMessage = "Access denied.";
                    return -2;
                }
            }

            ReturnCode = 0;
            // The script path is cache folder, then checksum, then the account subfolder, then the
            // checksum plus the extension for the given type. An unknown type makes the lookup
            // throw, which Run reports as -100.
            var scriptFile = Path.Combine(cacheFolder, CommandOptions.CheckSum, folderNameWithPermission, CommandOptions.CheckSum
                + ExecutableTaskConstants.scriptExtension[CommandOptions.Type]);

            if (!File.Exists(scriptFile))
            {
                this.ErrorMessage = "Invalid input, data file for checksum: " + CommandOptions.CheckSum + " does not exist.";
                return -3;
            }
            // Re-hashes the stored bytes and compares the result with the requested checksum using
            // a case-sensitive string comparison.
            if (!ExecutableTaskConstants.GetCheckSum(File.ReadAllBytes(scriptFile)).Equals(CommandOptions.CheckSum))
            {
                this.ErrorMessage = "Invalid checksum, the checksum of content stored in the checksum file is error, maybe the script file is injected, checksum: " + CommandOptions.CheckSum;
                return -4;
            }

            var folder = ExecutableTaskConstants.DecodeBase64(CommandOptions.WorkFolder);

            folder = Environment.ExpandEnvironmentVariables(folder);
            // A missing work folder is created before the signature check, so it can exist even
            // when the run later fails with -5.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            if (CommandOptions.VerifySignature == 1 && !VerifyPowerShellScriptSignature(scriptFile))
            {
                this.ErrorMessage = "Invalid signature, the signature of content is invalid, maybe the script file is injected, checksum: " + CommandOptions.CheckSum;
                return -5;
            }

            using (var runspace = RunspaceFactory.CreateRunspace())
            {
                runspace.Open();
                var runspaceInvoke = new RunspaceInvoke(runspace);
                // The policy change applies only to this runspace's process scope, letting the
                // script run whatever the machine-wide policy is.
                runspaceInvoke.Invoke("Set-ExecutionPolicy -Scope process -ExecutionPolicy Unrestricted -Force");

                var pipeline = runspace.CreatePipeline();
                using (pipeline)
                {
                    // The pipeline starts in the work folder, so the script's relative paths
                    // resolve there.
                    runspace.SessionStateProxy.Path.SetLocation(folder);
                    // The script runs in a child powershell process, so its exit code lands in
                    // $LASTEXITCODE of this runspace.
                    pipeline.Commands.AddScript("powershell -file '" + scriptFile.Replace("'", "''") + "'");
                    Collection<PSObject> results = pipeline.Invoke();

                    // Both conditions are required; the error records are joined one per line into
                    // the message, and Run then discards the output.
                    if (pipeline.HadErrors && pipeline.Error.Count > 0)
                    {
                        this.ErrorMessage = String.Join(Environment.NewLine, pipeline.Error.ReadToEnd());
                        return -6;
                    }
                    else
                    {
                        var outputLines = new List<string>();
                        // Each output object is stored through its ToString form as one array
                        // entry.
                        results.ToList().ForEach(e => outputLines.Add(e.ToString()));
                        Results = new JObject(new JProperty(ExecutableTaskConstants.TASK_RUNNER_RESULT_ATTR, JArray.FromObject(outputLines)));
                    }

                    // Reads $LASTEXITCODE through the same runspace that ran the pipeline.
                    Results.Add(ExecutableTaskConstants.TASK_RUNNER_EXIT_CODE_ATTR, getExitCode(runspaceInvoke));
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the child process exit code, or 0 when $LASTEXITCODE is unset, not a single
        /// value, or not an integer.
        /// </summary>
        private int getExitCode(RunspaceInvoke runspaceInvoke)
        {
            var lastExitCode = runspaceInvoke.Invoke("$LASTEXITCODE");
            int exitCode;

            if (lastExitCode != null && lastExitCode.Count == 1
                && int.TryParse(lastExitCode[0].ToString(), out exitCode))
            {
                return exitCode;
            }
            else
            {
                return 0;
            }
        }

        #endregion
    }

}
