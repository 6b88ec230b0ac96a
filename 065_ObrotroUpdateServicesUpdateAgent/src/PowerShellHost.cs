/*
 * Hosts a single PowerShell pipeline bound to its own opened runspace and runs scripts, commands
 * and caller-built pipelines on it. It collects the output objects and the text of the error
 * records. Every execution method first clears the previous commands and streams, so output and
 * errors from one call do not carry into the next; ExecutePSScript and ExecutePSCommand also lock
 * on the pipeline object while doing so. The RunScalar helpers build on Run and flatten the output
 * to trimmed text. Create wraps construction and returns null on failure, and Dispose releases the
 * runspace and the pipeline.
 */
using Obrotro.UpdateServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;

namespace Obrotro.UpdateServices.UpdateAgent
{
    internal class PowerShellHost : IDisposable
    {
        private bool bDisposed = false;

        public PowerShell Powershell { get; }
        public Runspace RunSpace { get; private set; }
        public InitialSessionState SessionState { get; }

        public static bool IsPSInstalled
        {
            get
            {
                try
                {
                    // True when the PowerShell key exists under HKLM; any registry exception is
                    // logged and reported as false rather than thrown.
                    return (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell") != null);
                }
                catch (Exception e)
                {
                    CustomLogger.TraceError(
                        string.Format("Unable to determine if Powershell is installed on the machine, exception: {0}", e));
                    return false;
                }
            }
        }

        public PowerShellHost()
        {
            SessionState = InitialSessionState.CreateDefault();
            RunSpace = RunspaceFactory.CreateRunspace(SessionState);
            // Opened here, before it is attached, so later Invoke calls run on it directly;
            // default session state supplies the built-in commands.
            RunSpace.Open();
            Powershell = PowerShell.Create();
            Powershell.Runspace = RunSpace;
        }

        /// <summary>
        /// Callers get null instead of an exception when the runspace cannot be created or opened,
        /// so they must check the result before use.
        /// </summary>
        public static PowerShellHost Create()
        {
            PowerShellHost psHost = null;
            try
            {
                psHost = new PowerShellHost();
            }
            catch (Exception e)
            {
                CustomLogger.TraceError(e.ToString());
            }

            return psHost;
        }

        public virtual void LoadSnapins(string[] psSnapins)
        {
            if (psSnapins == null)
            {
                throw new ArgumentNullException(nameof(psSnapins));
            }
            // Each snap-in is loaded with its own command; a failure is logged and the loop goes
            // on to the next name.
            foreach (string psSnapIn in psSnapins)
            {
                string loadCommand = "Add-PSSnapin " + psSnapIn;
                if (!ExecutePSCommand(loadCommand))
                {
                    CustomLogger.TraceError("Snapin " + psSnapIn + " failed to load");
                }
            }
        }

        private string GetLastError()
        {
            // Get errors
            StringBuilder sbError = new StringBuilder();
            // Records are joined with no separator, and the result is empty when the error stream
            // is empty, which callers use as their success test.
            if (Powershell.Streams.Error.Count > 0)
            {
                foreach (ErrorRecord err in Powershell.Streams.Error)
                {
                    sbError.Append(err.ToString());
                }
            }

            return sbError.ToString();
        }

        public virtual Collection<PSObject> ExecutePSScript(string script, out string errorMsg, bool formatString = false, bool reqCsv = false)
        {
            // Locking on the PowerShell instance keeps the clear, build and invoke steps of
            // concurrent callers from interleaving on the one shared pipeline.
            lock (Powershell)
            {
                Powershell.Commands.Clear();
                Powershell.Streams.ClearStreams();
                Powershell.Commands.AddScript(script);
                // Pipeline order is script, then ConvertTo-Csv -NoTypeInformation, then
                // Out-String, so setting both flags gives one string object holding the CSV lines.
                if (reqCsv)
                {
                    Powershell.AddCommand("ConvertTo-Csv");
                    Powershell.AddParameter("NoTypeInformation");
                }

                if (formatString)
                {
                    Powershell.AddCommand("Out-String");
                }

                // Exceptions thrown by Invoke are not caught here and reach the caller;
                // non-terminating errors come back only through errorMsg.
                Collection<PSObject> results = Powershell.Invoke();
                errorMsg = GetLastError();

                return results;
            }
        }

        /// <summary>
        /// Returns false if Invoke throws or any error record is written; output objects are
        /// discarded.
        /// </summary>
        public virtual bool ExecutePSCommand(string script)
        {
            bool success = true;
            try
            {
                lock (Powershell)
                {
                    Powershell.Commands.Clear();
                    Powershell.Streams.ClearStreams();
                    Powershell.Commands.AddScript(script);
                    Powershell.Invoke();
                    // Get errors
                    string error = GetLastError();

                    if (!string.IsNullOrEmpty(error))
                    {
                        CustomLogger.TraceError("PowerShell error: " + error);
                        success = false;
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.TraceError(
                    string.Format("Error executing PowerShell script, file='{0}', exception={1}", script, e));
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Run a command without any error handling 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Collection<PSObject> Run(string command, List<string> parameters, out string errorMsg)
        {
            errorMsg = string.Empty;

            Powershell.Commands.Clear();
            Powershell.Streams.ClearStreams();
            Powershell.AddScript(command);
            if (parameters != null)
            {
                foreach (string param in parameters)
                {
                    // AddParameter with only a name adds a switch parameter to the script command,
                    // so each entry becomes a -name switch on it.
                    Powershell.AddParameter(param);
                }
            }

            // Errors are logged and returned but not thrown; an exception from Invoke still
            // propagates.
            var result = Powershell.Invoke();
            errorMsg = GetLastError();
            if (!string.IsNullOrEmpty(errorMsg))
            {
                CustomLogger.TraceError("PowerShell error: " + errorMsg);
            }

            return result;
        }

        /// <summary>
        /// run a script block with parameter support 
        /// </summary>
        /// <param name="scriptBuilderAction"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public Collection<PSObject> Run(Action<PowerShell> scriptBuilderAction, out string errorMsg)
        {
            errorMsg = string.Empty;

            Powershell.Commands.Clear();
            Powershell.Streams.ClearStreams();
            // The action receives the cleared pipeline and must add the commands to run, e.g. ps
            // => ps.AddCommand("Get-Date"); Invoke follows directly.
            scriptBuilderAction(Powershell);

            var result = Powershell.Invoke();
            errorMsg = GetLastError();
            if (!string.IsNullOrEmpty(errorMsg))
            {
                CustomLogger.TraceError("PowerShell error: " + errorMsg);
            }

            return result;
        }

        //scalar results, returns empty string on error
        public string RunScalar(string command, string[] parameters, out string errorMsg)
        {
            string sResult = string.Empty;
            List<string> scriptParams = new List<string>();

            // Out-String is put first unless an entry already matches it ignoring case. For
            // example, null gives {Out-String}, {"Verbose"} gives {Out-String, Verbose}, and
            // {"out-string"} stays as it is.
            if (parameters == null || !parameters.Contains("Out-String", StringComparer.OrdinalIgnoreCase))
            {
                scriptParams.Add("Out-String");
            }

            if (parameters != null)
            {
                scriptParams.AddRange(parameters);
            }

            Collection<PSObject> results = Run(command, scriptParams, out errorMsg);

            if (results != null)
            {
                StringBuilder sb = new StringBuilder();
                // Null output objects are skipped and the rest are joined one per line, then
                // trimmed, so outputs "a" and "b" give two lines with no trailing newline.
                foreach (PSObject pso in results)
                {
                    if (pso != null)
                    {
                        sb.AppendLine(pso.ToString());
                    }
                }
                sResult = sb.ToString().Trim();
            }
            return sResult;
        }

        //scalar results, returns empty string on error
        public string RunScalar(Action<PowerShell> scriptBuilderAction, out string errorMsg)
        {
            string sResult = string.Empty;

            // Same flattening as the other overload, applied to a caller-built pipeline.
            Collection<PSObject> results = Run(scriptBuilderAction, out errorMsg);

            if (results != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (PSObject pso in results)
                {
                    if (pso != null)
                    {
                        sb.AppendLine(pso.ToString());
                    }
                }
                sResult = sb.ToString().Trim();
            }
            return sResult;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (!bDisposed)
            {
                // The runspace is disposed before the PowerShell object that uses it; the flag
                // makes later calls no-ops whatever bDisposing is.
                if (RunSpace != null)
                {
                    RunSpace.Dispose();
                }

                if(Powershell != null)
                { 
                    Powershell.Dispose();
                }
                
                bDisposed = true;
            }
        }
    }
}
