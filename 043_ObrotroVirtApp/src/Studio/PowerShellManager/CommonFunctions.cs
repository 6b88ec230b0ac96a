/*
 * Runs PowerShell scripts in runspaces, logging their output and errors, and wraps adding, looking
 * up and registering MSIX packages on the client. Each public MSIX method opens its own runspace
 * and gives PowerShellHelper a delegate that sends every script through RunScript on that
 * runspace. It then disposes the runspace in a finally block, so the runspace is released even
 * when the helper throws. The two shorter RunScript overloads forward to the full one. That
 * overload attaches optional parameters to the script command, invokes it, and collects pipeline
 * error records as strings rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Obrotro.VirtApp.Vda.Common;
using DirectoryInfo = System.IO.DirectoryInfo;
using FileInfo = System.IO.FileInfo;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    public class CommonFunctions
    {
        /// <summary>
        /// Set by the constructor for use by derived classes; the static methods here take a
        /// runspace as an argument or create their own.
        /// </summary>
        protected Runspace _mRunspace = null;
        public CommonFunctions(ref Runspace runspace)
        {
            // Only the reference is copied, so reassigning the caller's variable afterwards does
            // not change this field.
            this._mRunspace = runspace;
        }

        /// <summary>
        /// Path to the AppvClient module manifest; nothing in this class reads it.
        /// </summary>
        public const string ClientImportModulePath = @"C:\Program Files\Microsoft Application Virtualization\Client\AppvClient\AppvClient.psd1";

        /// <summary>
        /// Drains the pipeline's error stream and logs every ErrorRecord with its details and
        /// FullyQualifiedErrorId. Only after all of them are logged does it throw the first one's
        /// exception, so later errors still reach the log. Items whose base object is not an
        /// ErrorRecord are skipped. ReadToEnd empties the stream, so a second call finds nothing to
        /// report.
        /// </summary>
        static protected void PrintAnyPipelineErrorsAndThrowFirst(Pipeline pipeline)
        {

            var exceptions = new List<ErrorRecord>();
            if (pipeline.Error.Count > 0)
            {
                foreach (var item in pipeline.Error.ReadToEnd())
                {
                    var result = (PSObject)item;
                    if (result == null) continue;
                    var errorSignal = result.BaseObject as ErrorRecord;
                    if (errorSignal == null) continue;
                    var messageWriteLine = string.Format(
                        (IFormatProvider)CultureInfo.CurrentCulture,
                        "Error encountered in Pipeline invocation: {0} FullyQualifiedErrorId={1} ",
                        errorSignal.ErrorDetails,
                        errorSignal.FullyQualifiedErrorId);
                    Logger.LogError(messageWriteLine);
                    exceptions.Add(errorSignal);
                }
            }
            if (exceptions.Any())
            {
                throw exceptions.First().Exception;
            }
        }
        /// <summary>
        /// Runs the script without extra parameters and discards the collected error strings.
        /// </summary>
        public static Collection<PSObject> RunScript(ref Runspace poshRunspace, string script)
        {
            return RunScript(ref poshRunspace, script, out List<string> _);
        }
        /// <summary>
        /// Forwards with a null parameter collection, so only the script itself runs.
        /// </summary>
        public static Collection<PSObject> RunScript(ref Runspace poshRunspace, string script, out List<string> errorsEncounteredInPipeline)
        {
            return RunScript(ref poshRunspace, script, out errorsEncounteredInPipeline, null);
        }
        /// <summary>
        /// Runs a powershell script given an array of arguments <h4>With output </h4> <p> It does not throw any nor return any Error Recrods. Returned output is in array
        /// of string objects rather than error object's string representation</p></summary>      
        /// <param name="poshRunspace">Use a runspace to execute the script</param>
        /// <param name="script">Powershell script</param>
        /// <param name="errorsEncounteredInPipeline">Errors encountered during execution</param>
        public static Collection<PSObject> RunScript(ref Runspace poshRunspace, string script, out List<string> errorsEncounteredInPipeline, CommandParameterCollection parameters = null)
        {
            // Errors written to the pipeline's error stream come back through
            // errorsEncounteredInPipeline and are not thrown. Only an exception raised by Invoke
            // itself propagates, and it is logged first.
            Logger.LogEntry("RunScript");
            try
            {
                // Created first, so a script that writes no errors yields an empty list rather
                // than null.
                errorsEncounteredInPipeline = new List<string>();
                Collection<PSObject> results;
                Pipeline poshPipeline = poshRunspace.CreatePipeline();
                poshPipeline.Commands.AddScript(script);
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        // Parameters go onto Commands[0], the script command added just above, so
                        // they bind to the script's own parameters. With two parameters, both are
                        // added to that one command.
                        poshPipeline.Commands[0].Parameters.Add(p);
                    }
                }
                Logger.LogMessage(
                    string.Format(CultureInfo.InvariantCulture,
                    "Script added to PowerShell pipeline is {0}",
                    script));
                try
                {
                    results = poshPipeline.Invoke();
                    // Scripts have many ways of indicating errors; some may generate 	
                    // an exception during invoke, some may populate the pipeline 	
                    // state's Reason property, others may populate the Error resource. 
                    // Here we check the runspace pipeline state and the error resource.
                    if (PipelineState.Failed == poshPipeline.PipelineStateInfo.State)
                    {
                        Logger.LogMessage("Errors encountered in Pipeline invocation");
                    }
                    // ReadToEnd drains the error stream, so the strings copied into the out list
                    // are the caller's only record of these errors once this method returns.
                    if (poshPipeline.Error != null && poshPipeline.Error.Count > 0)
                    {
                        var issues = poshPipeline.Error.ReadToEnd();
                        Logger.LogMessage(issues.ToString());
                        errorsEncounteredInPipeline.AddRange(
                            issues.Select(issue => issue.ToString()));
                    }
                    // An empty result is logged but still returned as an empty collection, never
                    // as null.
                    if (!results.Any())
                    {
                        Logger.LogMessage("PowerShell script returned an empty collection");
                    }
                    return results;

                }
                catch (Exception exp)
                {
                    Logger.LogError("Exception caught while invoking PowerShell pipeline", exp);
                    // Rethrowing with throw keeps the original stack trace for the caller.
                    throw;
                }
            }
            finally
            {
                // Exit is logged both on normal return and when an exception escapes.
                Logger.LogExit("RunScript");
            }
            
        }//RunScript

        /// <summary>
        /// Runs PowerShell scripts to add msix package to client
        /// </summary>
        /// <param name="msixStartDetails">MSIX module details needed to connect to client</param>      
        public static void AddMsixPackage(string msixStartDetails)
        {
            Logger.LogEntry("AddMsixPackage");
            try
            {
                Logger.LogMessage(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "msixStartDetails is : '{0}' ",
                        msixStartDetails));

                // A fresh runspace per call means no variables or loaded modules carry over
                // between package operations.
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                // The lambda captures the local runspace, so every script the helper runs goes
                // through RunScript on this runspace. The runspace must stay open until the helper
                // call finishes.
                var powerShellHelper = new PowerShellHelper((string script, out List<string> encountered) => RunScript(ref runspace, script, out encountered));
                try
                {
                    if (!powerShellHelper.TryAddMsixPackage(msixStartDetails))
                    {
                        // A false result from the helper becomes an exception whose message points
                        // back to the errors already logged.
                        throw new Exception("The package could not be added to the client. See exception messages above for details");
                    }
                }
                finally
                {
                    // Disposing in finally releases the runspace whether the helper succeeds,
                    // returns false or throws.
                    runspace.Dispose();
                }
            }
            finally
            {
                Logger.LogExit("AddMsixPackage");
            }
        }

        /// <summary>
        /// Runs PowerShell scripts to get msix package to client
        /// </summary>
        /// <param name="msixStartDetails">MSIX module details needed to connect to client</param>      
        public static PSObject GetMsixPackage(IEnumerable<string> msixStartDetails)
        {
            Logger.LogEntry("GetMsixPackage");
            try
            {
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                // Same delegate pattern as AddMsixPackage; the runspace stays open only for the
                // duration of the helper call.
                var powerShellHelper = new PowerShellHelper((string script, out List<string> encountered) => RunScript(ref runspace, script, out encountered));
                try
                {
                    // The return value is computed before the finally disposes the runspace.
                    return powerShellHelper.GetMsixPackage(msixStartDetails);
                }
                finally
                {
                    runspace.Dispose();
                }
            }
            finally
            {
                Logger.LogExit("GetMsixPackage");
            }
        }

        /// <summary>
        /// Runs PowerShell scripts to get AppAttach msix package to client
        /// </summary>
        /// <param name="package">AppAttachApplication representing an AppAttach msix package</param>      
        public static PSObject GetAppAttachMsixPackage(AppAttachApplication package)
        {
            Logger.LogEntry("GetAppAttachMsixPackage");
            try
            {
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                var powerShellHelper = new PowerShellHelper((string script, out List<string> encountered) => RunScript(ref runspace, script, out encountered));
                try
                {
                    // The lookup uses only the package's PackageFullName, so other fields of the
                    // AppAttachApplication play no part here.
                    return powerShellHelper.GetMsixPackageByFullName(package.PackageFullName);
                }
                finally
                {
                    runspace.Dispose();
                }
            }
            finally
            {
                Logger.LogExit("GetAppAttachMsixPackage");
            }
        }

        /// <summary>
        /// Runs PowerShell scripts to register AppAttach msix package to client
        /// </summary>
        /// <param name="package">AppAttachApplication representing an AppAttach msix package</param>      
        public static void RegisterAppAttachMsixPackage(AppAttachApplication package)
        {
            Logger.LogEntry("RegisterAppAttachMsixPackage");
            try
            {
                var runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                var powerShellHelper = new PowerShellHelper((string script, out List<string> encountered) => RunScript(ref runspace, script, out encountered));
                try
                {
                    // A false result is turned into an exception, so callers see a failure only as
                    // a thrown exception.
                    if (!powerShellHelper.TryRegisterAppAttachMsixPackage(package))
                    {
                        throw new Exception("The AppAttach MSIX Package was not registered. See exception messages above for details.");
                    }
                }
                finally
                {
                    // Released on every path, including the exception thrown just above.
                    runspace.Dispose();
                }
            }
            finally
            {
                Logger.LogExit("RegisterAppAttachMsixPackage");
            }
        }
     }//class CommonFunctions
}//namespace
