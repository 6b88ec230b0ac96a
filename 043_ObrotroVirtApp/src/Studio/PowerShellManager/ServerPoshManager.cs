using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Security.Principal;

using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using System.Resources;
using System.Reflection;

using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using System.Security.Authentication;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using System.Threading;

using System.Linq;

using System.Text.RegularExpressions;
using System.Management.Instrumentation;

using System.Xml.Serialization;

using Obrotro.PZ.PowerShellManager.Properties;

using System.Runtime.Hosting;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    /// <summary>
    /// Provides methods for interfacing with the AppV post build services.
    /// </summary>
    public class ServerPoshManager
    {
        private string m_SzAppVManagementServer;
        private Uri m_UriManagementServer;
        private WSManConnectionInfo m_coninfoMgmtServer;
        private Runspace m_rspaceMgmtServer;
        private PowerShell m_PowerShellAppVServer;
        private Dictionary<string, AppVServerPackage> m_setAppVPackages;
        private string m_PowerShellRemotingPort;
        private bool m_Initialized;
        private bool m_IsManagementServer;
        // for storing publishing server port
        private string m_PublishingServerPort;
        /// <summary>
        /// for checking if SSL protocol is enabled.
        /// </summary>
        private bool m_IsHTTPS;

        /// <summary>
        /// Resets the server settings of the ServerPoshManager.
        /// </summary>
        /// <param name="managementServerName">The name of the server machine.</param>
        /// <param name="isManagementServer">If management server is checked.</param>
        /// <param name="publishingServerPort">For storing publishing server port.</param>
        /// <param name="isHttps">Whether SSL is currently enabled.</param>
        public void Reuse(string managementServerName, bool isManagementServer, string publishingServerPort, bool isHttps)
        {
            Logger.LogEntry("Reuse");

            string resolvedServer = ResolveHostNameAlias(managementServerName);
            if (!string.Equals(resolvedServer, m_SzAppVManagementServer, StringComparison.OrdinalIgnoreCase))
            {
                CloseServerSession();
                m_UriManagementServer = null;
            }
            m_SzAppVManagementServer = resolvedServer;
            m_IsManagementServer = isManagementServer;
            m_PublishingServerPort = publishingServerPort;
            m_IsHTTPS = isHttps;

            string logMessage = string.Format(CultureInfo.InvariantCulture,"m_SzAppVManagementServer is \"{0}\" m_IsManagementServer is \"{1}\" m_PublishingServerPort is \"{2}\" m_IsHTTPS is \"{3}\"", m_SzAppVManagementServer, m_IsManagementServer, m_PublishingServerPort, m_IsHTTPS);
            Logger.LogMessage(logMessage, false, null, Globals.ModuleName);
        }

        /// <summary>
        /// Creates an instance of the ServerPoshManager object.
        /// </summary>
        /// <param name="managementServerName">The name of the server machine.</param>
        /// <param name="publishingServerPort">The publishing server port.</param>
        /// <param name="isManagementServer">States if the machine is Management Server.</param>
        /// <param name="isHttps">States whether SSL is currently enabled.</param>
        public ServerPoshManager(string managementServerName, 
                                 bool isManagementServer = true,
                                 string publishingServerPort = "",
                                 bool isHttps = false)
        {
            Logger.LogEntry(".ctor");

            m_UriManagementServer = null;
            m_SzAppVManagementServer = ResolveHostNameAlias(managementServerName);
            m_IsManagementServer = isManagementServer;
            m_PublishingServerPort = publishingServerPort;
            m_IsHTTPS = isHttps;
            Logger.LogExit(".ctor");
        }

        /// <summary>
        /// Initializes all of the members of the ServerPoshManager for usage.
        /// </summary>
        public void Initialize()
        {
            Logger.LogEntry("Initialize"); 
    
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    Runspace rs = RunspaceFactory.CreateRunspace();
                    rs.Open();
                    ps.Runspace = rs;

                    ps.Commands.Clear();

                    //Checking if the m_SzAppVManagementServer is a IP Address and if it is then get the 'host name' and store it.
                    Uri uriResult = null;
                    IPAddress tempIPHolder;
                    if (IPAddress.TryParse(m_SzAppVManagementServer, out tempIPHolder))
                    {
                        m_SzAppVManagementServer = Dns.GetHostEntry(m_SzAppVManagementServer).HostName;
                    }
                    else if (Uri.TryCreate(m_SzAppVManagementServer, UriKind.Absolute, out uriResult) && string.IsNullOrEmpty(uriResult.Host) == false)
                    {
                        if (IPAddress.TryParse(uriResult.Host, out tempIPHolder))
                        {
                            m_SzAppVManagementServer = Dns.GetHostEntry(tempIPHolder).HostName;
                        }
                    }

                    Collection<PSObject> results = new Collection<PSObject>();
                    if (TryGetWSManInstance(ps, m_SzAppVManagementServer, out results))
                    {
                        try
                        {
                            foreach (PSObject obj in results)
                            {
                                if (obj.Properties["Transport"] != null && !string.Equals(Convert.ToString(obj.Properties["Transport"].Value, CultureInfo.InvariantCulture), "HTTP", StringComparison.OrdinalIgnoreCase))
                                    continue;
                                m_PowerShellRemotingPort = obj.Properties["Port"].Value.ToString();
                            }
                        }
                        catch (NullReferenceException nullRef)
                        {
                            Logger.LogError("Null Reference Exception occurred.", nullRef, "Initialize");

                            throw new PowerShellException(
                                string.Format(CultureInfo.InvariantCulture
                                            , "Could not read PowerShell Remoting port from machine [ {0} ]"
                                            , m_SzAppVManagementServer), nullRef);
                        }

                        if (m_UriManagementServer == null)
                        {
                            m_UriManagementServer = new Uri(string.Format(CultureInfo.CurrentCulture, "http://{0}:{1}/wsman", m_SzAppVManagementServer, m_PowerShellRemotingPort));
                            m_coninfoMgmtServer = new WSManConnectionInfo(m_UriManagementServer);

                            m_rspaceMgmtServer = RunspaceFactory.CreateRunspace(m_coninfoMgmtServer);
                            m_rspaceMgmtServer.Open();

                            m_PowerShellAppVServer = PowerShell.Create();
 
                            m_PowerShellAppVServer.Runspace = m_rspaceMgmtServer;
                        }

                        if (this.m_IsManagementServer)
                        {
                            //clear any existing streams
                            m_PowerShellAppVServer.Streams.ClearStreams();
                            m_PowerShellAppVServer.Commands.Clear();

                            //import the module to test if we are running on valid management server
                            m_PowerShellAppVServer.AddScript("Import-Module AppVServer.psd1");

                            PowerShellInvoke();
                            if (m_PowerShellAppVServer.Streams.Error.Count > 0)
                            {
                                string err = string.Format(CultureInfo.InvariantCulture, "ServerPoshManager::Initialize - The Machine [ {0} ]is not a valid Management Server ", m_SzAppVManagementServer);
                                Logger.LogError(err, null, "Initialize");

                                throw new InvalidAppVManagementServerException(err);
                            }

                            m_PowerShellAppVServer.Commands.Clear();
                            m_setAppVPackages = new Dictionary<string, AppVServerPackage>();
                            m_Initialized = true;
                        }
                        else
                        {
                            //clear any existing streams
                            m_PowerShellAppVServer.Streams.ClearStreams();
                            m_PowerShellAppVServer.Commands.Clear();

                            //dont do anything just read any property registry value to see if this works
                            m_PowerShellAppVServer.AddScript(@"Get-ItemProperty -Path Registry::HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\AppV\Server\PublishingService");

                            results = m_PowerShellAppVServer.Invoke();
                            if (m_PowerShellAppVServer.Streams.Error.Count > 0)
                            {
                                string err = string.Format(CultureInfo.InvariantCulture, "ServerPoshManager::Initialize - Could not read registry from the machine {0}", m_SzAppVManagementServer);
                                Logger.LogError(err, m_PowerShellAppVServer.Streams.Error[0].Exception, "Initialize");
                                throw new PowerShellException(err, m_PowerShellAppVServer.Streams.Error[0].Exception);
                            }
                            //parse the registry object and test the port for the PUBLISHING_WEBSITE_NAME
                            try
                            {
                                foreach (PSObject obj in results)
                                {
                                    string installdir = obj.Properties["INSTALLDIR"].Value.ToString();
                                    string publishinWebsite = obj.Properties["PUBLISHING_WEBSITE_NAME"].Value.ToString();
                                    string port = obj.Properties["PUBLISHING_WEBSITE_PORT"].Value.ToString();
                                    string mgtserver = obj.Properties["PUBLISHING_MGT_SERVER"].Value.ToString();
                                    string timeout = obj.Properties["PUBLISHING_MGT_SERVER_TIMEOUT"].Value.ToString();
                                    string refreshInterval = obj.Properties["PUBLISHING_MGT_SERVER_REFRESH_INTERVAL"].Value.ToString();

                                    if (m_IsHTTPS)
                                    {
                                        //web site name is ex: Default Web Site. Get the site binding for https and check if the port no is as expected.since we are not
                                        //scripted for the web adminstration module let use the appcmd for reading site properties
                                        m_PowerShellAppVServer.Commands.Clear();
                                        m_PowerShellAppVServer.AddScript(Environment.ExpandEnvironmentVariables("%SystemRoot%") + @"\System32\inetsrv\appcmd list site '" + System.Management.Automation.Language.CodeGeneration.EscapeSingleQuotedStringContent(publishinWebsite) + @"'");
                                        results = m_PowerShellAppVServer.Invoke();
                                        if (m_PowerShellAppVServer.Streams.Error.Count > 0)
                                        {
                                            string err = string.Format(CultureInfo.CurrentCulture, "Could not read IIS Websites from the machine [ {0} ]", m_SzAppVManagementServer);
                                            Logger.LogError(err, m_PowerShellAppVServer.Streams.Error[0].Exception, "Initialize");
                                            throw new PowerShellException(err, m_PowerShellAppVServer.Streams.Error[0].Exception);
                                        }

                                        StringBuilder mOutputResult = new StringBuilder();
                                        foreach (PSObject pos in results)
                                        {
                                            mOutputResult.AppendLine(pos.ToString());
                                        }

                                        //look out for https/*:123:

                                        string mSslOutput = mOutputResult.ToString();

                                        int httpsIndex = mSslOutput.IndexOf("https/*:", StringComparison.OrdinalIgnoreCase);
                                        if (httpsIndex < 0)
                                        {
                                            throw new InvalidAppVPublishingServerException(
                                                string.Format(CultureInfo.InvariantCulture, Resources.AppVInvalidPublishingServerError, m_SzAppVManagementServer));
                                        }
                                        mSslOutput = mSslOutput.Substring(httpsIndex + 8);
                                        string currentPort = mSslOutput.Substring(0, mSslOutput.IndexOf(":", StringComparison.OrdinalIgnoreCase));

                                        if (currentPort != m_PublishingServerPort)
                                        {
                                            throw new InvalidAppVPublishingServerException(
                                                string.Format(
                                                    CultureInfo.CurrentCulture,
                                                    Resources.AppVServerPortNumberMismatchError,
                                                    m_SzAppVManagementServer,
                                                    m_PublishingServerPort,
                                                    currentPort));
                                        }
                                    }
                                    else
                                    {
                                        //check the port no.is as expected
                                        if (port != m_PublishingServerPort)
                                        {
                                            throw new InvalidAppVPublishingServerException(
                                                string.Format(
                                                    CultureInfo.InvariantCulture,
                                                    Resources.AppVServerPortNumberMismatchError,
                                                    m_SzAppVManagementServer,
                                                    m_PublishingServerPort,
                                                    port));
                                        }
                                    }
                                }
                            }
                            catch (NullReferenceException nullRef)
                            {
                                //Throw an exception.
                                string err = string.Format(CultureInfo.InvariantCulture, Resources.AppVInvalidPublishingServerError, m_SzAppVManagementServer);
                                Logger.LogError(err, nullRef, "Initialize");
                                throw new InvalidAppVPublishingServerException(err, nullRef);
                            }
                        }

                    }
                    else
                    {
                        foreach (ErrorRecord err in ps.Streams.Error)
                        {

                            if (err.Exception is System.IO.FileNotFoundException)
                            {
                                throw new PowerShellException(Resources.AppVServerConnectionFileNotFoundError, err.Exception);
                            }
                            if (err.Exception is System.Runtime.InteropServices.COMException)
                            {
                                throw new PowerShellException(Resources.AppVServerConnectionComError, err.Exception);
                            }
                            if (err.Exception is UnauthorizedAccessException)
                            {
                                throw new PowerShellException(string.Format(CultureInfo.CurrentCulture, Resources.AppVServerConnectionUnautorizedAccessError, m_SzAppVManagementServer), err.Exception);
                            }

                            //unknown exception
                            throw new PowerShellException(Resources.AppVServerConnectionComError, err.Exception);
                        }
                    }
                }
            }
            catch (PSInvalidOperationException pse)
            {
                //re throw.
                string err = "There was error when trying to establish PowerShell connection to the server";

                Logger.LogError(err, pse, "Initialize");
                throw new CommunicationException(err, pse);
            }
            finally
            {
                Logger.LogExit("Initialize");
            }
        }

        /// <summary>
        /// Gets a WSManInstance from the given PowerShell and HostName.
        /// </summary>
        /// <param name="ps">The PowerShell used to remote to another machine.</param>
        /// <param name="hostname">The alias of the machine.</param>
        /// <param name="result">The listener instance.</param>
        /// <returns>Returns a boolean indicating the result.</returns>
        private static bool TryGetWSManInstance(PowerShell ps, string hostname, out Collection<PSObject> result)
        {
            Logger.LogEntry("TryGetWSManInstance");
            try
            {
                ps.Commands.Clear();
                ps.Streams.ClearStreams();
                ps.AddCommand("Get-WSManInstance")
                  .AddParameter("ResourceURI", "winrm/config/listener")
                  .AddParameter("ComputerName", hostname)
                  .AddParameter("Enumerate");
                result = ps.Invoke();
                if (ps.Streams.Error.Any())
                {
                    foreach (ErrorRecord err in ps.Streams.Error)
                    {
                        if (err.Exception is System.IO.FileNotFoundException)
                        {
                            Logger.LogMessage("PowerShellInvoke - Unable to access the machine.", "TryGetWSManInstance");
                        }
                        else if (err.Exception is System.Runtime.InteropServices.COMException)
                        {
                            
                            Logger.LogMessage("SPowerShellInvoke - PowerShell remoting is not enabled.", "TryGetWSManInstance");
                        }
                        else if (err.Exception is UnauthorizedAccessException)
                        {
                            Logger.LogMessage("PowerShellInvoke - Access is denied.", "TryGetWSManInstance");
                        }
                        else
                        {
                            Logger.LogMessage(err.Exception.Message, "TryGetWSManInstance");
                        }
                    }
                    return false;
                }
                else
                {
                    Logger.LogMessage("WSMan instance was retrieved.", "TryGetWSManInstance");
                    return true;
                }
            }        
            finally
            {
                Logger.LogExit("TryGetWSManInstance");
            }
        }

        /// <summary>
        /// Gets a valid hostname that can be ping'd over the network.
        /// </summary>
        /// <param name="hostNameOrAlias">The alias of a machine.</param>
        /// <returns>Returns a valid hostname.</returns>
        private static string ResolveHostNameAlias(string hostNameOrAlias)
        {
            Logger.LogEntry("ResolveHostNameAlias");
            try
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Stored host name or Alias = '{0}'.", hostNameOrAlias), "ResolveHostNameAlias");

                using (PowerShell ps = PowerShell.Create())
                {
                    Runspace rs = RunspaceFactory.CreateRunspace();
                    rs.Open();
                    ps.Runspace = rs;
                    Collection<PSObject> results = new Collection<PSObject>();
                    if (TryGetWSManInstance(ps, hostNameOrAlias, out results))
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Using the stored host name '{0}' to contact the server.", hostNameOrAlias), "ResolveHostNameAlias");
                        return hostNameOrAlias;
                    }

                    string hostname = RecurseHostNameResolution(ps, hostNameOrAlias);
                    if (string.Equals(hostNameOrAlias, hostname, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Using the stored host name '{0}' to contact the server.", hostNameOrAlias), "ResolveHostNameAlias");
                        return hostNameOrAlias;
                    }
                    return hostname;
                }
            }
            finally
            {
                Logger.LogExit("Exit: ServerPoshManager::hostNameOrAlias");
            }
        }

        /// <summary>
        /// Gets a valid alias corresponding to a given hostnameOrAlias
        /// </summary>
        /// <param name="ps">The PowerShell used to remote to another machine.</param>
        /// <param name="hostNameOrAlias">The alias of a machine.</param>
        /// <returns>Returns a valid alias.</returns>
        private static string RecurseHostNameResolution(PowerShell ps, string hostNameOrAlias)
        {
            return RecurseHostNameResolution(ps, hostNameOrAlias, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the host name for the given address, or null if it cannot be resolved.
        /// </summary>
        private static string ReverseLookupHostName(IPAddress ip)
        {
            try
            {
                return Dns.GetHostEntry(ip).HostName;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a valid alias corresponding to a given hostnameOrAlias, skipping names already visited.
        /// </summary>
        private static string RecurseHostNameResolution(PowerShell ps, string hostNameOrAlias, HashSet<string> visited)
        {
            if (!visited.Add(hostNameOrAlias))
            {
                return hostNameOrAlias;
            }

            IPHostEntry hostEntry;
            try
            {
                hostEntry = Dns.GetHostEntry(hostNameOrAlias);
            }
            catch (System.Net.Sockets.SocketException)
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Unable to resolve IP Address from stored host name or Alias '{0}'.", hostNameOrAlias), "RecurseHostNameResolution");
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Using stored host name '{0}' to contact the server.", hostNameOrAlias), "RecurseHostNameResolution");
                return hostNameOrAlias;
            }

            Collection<PSObject> results = new Collection<PSObject>();

            string trueHostname = hostEntry.HostName;
            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Resolved host name = '{0}'", trueHostname), "RecurseHostNameResolution");

            if (!String.Equals(trueHostname, hostNameOrAlias, StringComparison.OrdinalIgnoreCase))
            {
                if (TryGetWSManInstance(ps, trueHostname, out results))
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Using resolved host name '{0}' to contact the server.", trueHostname), "RecurseHostNameResolution");
                    return trueHostname;
                }
            }

            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to resolve host name aliases for '{0}'.", hostEntry.HostName), "RecurseHostNameResolution");

            foreach (String ipHostnameAlias in hostEntry.AddressList.Select(ReverseLookupHostName).Where(name => name != null).Distinct())
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Aliased host name = '{0}'", ipHostnameAlias), "RecurseHostNameResolution");

                if (String.Equals(ipHostnameAlias, trueHostname, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (TryGetWSManInstance(ps, ipHostnameAlias, out results))
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Using aliased host name '{0}' to contact the server.", ipHostnameAlias), "RecurseHostNameResolution");
                    return ipHostnameAlias;
                }

                string check = RecurseHostNameResolution(ps, ipHostnameAlias, visited);
                if (string.Equals(ipHostnameAlias, check, StringComparison.OrdinalIgnoreCase))
                    continue;

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "A suitable alias '{0}' was found from the hostname '{1}'.", check, ipHostnameAlias), "RecurseHostNameResolution");
                return check;
            }

            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "No Suitable alias was found from the hostname '{0}'.", hostNameOrAlias), "RecurseHostNameResolution");
            return hostNameOrAlias;
        }

        /// <summary>
        /// Gets the AppVServerPackage corresponding to the given PackageKey.
        /// The packageKey is made up of [Guid]_[serverid]
        /// </summary>
        /// <param name="packageKey">The key for the given server package.</param>
        /// <returns>Returns a valid server package.</returns>
        public AppVServerPackage PackageFromPackageKey(string packageKey)
        {
            Logger.LogEntry("PackageFromPackageKey");
            try
            {
                AppVServerPackage retserverpackage = null;
                if (m_setAppVPackages.TryGetValue(packageKey, out retserverpackage))
                {
                    return retserverpackage;
                }

                return null;
            }
            finally
            {
                Logger.LogExit("PackageFromPackageKey");
            }
        }

        /// <summary>
        /// Tries to invoke the PowerShell command that was previously set with powerShell.AddCommand or powerShell.AddScript.
        /// </summary>
        /// <returns>Returns a collection of PSObjects.</returns>
        private Collection<PSObject> PowerShellInvoke()
        {
            Logger.LogEntry("PowerShellInvoke");
            try
            {
                return m_PowerShellAppVServer.Invoke();
            }
            catch (OutOfMemoryException outOfMemoryException)
            {
                string err = "Internal error in PowerShell operation: Insufficient memory";

                Logger.LogError(err, outOfMemoryException, "PowerShellInvoke");
                throw new PowerShellException(err, outOfMemoryException);
            }
            catch (InvalidPowerShellStateException invalidPowerShellStateException)
            {
                string err = "Internal error in PowerShell operation: Invalid State";
                Logger.LogError(err, invalidPowerShellStateException, "PowerShellInvoke");
                throw new PowerShellException(err, invalidPowerShellStateException);
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                string err = "Internal error in PowerShell operation: Object Disposed";
                Logger.LogError(err, objectDisposedException, "PowerShellInvoke");
                throw new PowerShellException(err, objectDisposedException);
            }
            catch (InvalidOperationException invalidOperationException)
            {
                string err = "Internal error in PowerShell operation: Invalid Operation";
                Logger.LogError(err, invalidOperationException, "PowerShellInvoke");
                throw new PowerShellException(err, invalidOperationException);
            }
            catch (ThreadAbortException threadAbortException)
            {
                string err = "Internal error in PowerShell operation: Thread Aborted";
                Logger.LogError(err, threadAbortException, "PowerShellInvoke");
                throw new PowerShellException(err, threadAbortException);
            }
            catch (ParameterBindingException parameterBindingException)
            {
                string err = "Internal error in PowerShell operation: Parameter Binding Failed";
                Logger.LogError(err, parameterBindingException, "PowerShellInvoke");
                throw new PowerShellException(err, parameterBindingException);
            }
            catch (CmdletProviderInvocationException cmdletProviderInvocationException)
            {
                string err = "Internal error in PowerShell operation: Terminating error in cmdlet";
                Logger.LogError(err, cmdletProviderInvocationException, "PowerShellInvoke");
                throw new PowerShellException(err, cmdletProviderInvocationException);
            }
            catch (ActionPreferenceStopException actionPreferenceStopException)
            {
                string err = "Internal error in PowerShell operation: ActionPreference(Stop/Inquire) caused terminating error.";
                Logger.LogError(err, actionPreferenceStopException, "PowerShellInvoke");
                throw new PowerShellException(err, actionPreferenceStopException);
            }
            catch (PipelineStoppedException pipelineStoppedException)
            {
                string err = "Internal error in PowerShell operation: PipelineStopped Exception occurred.";
                Logger.LogError(err, pipelineStoppedException, "PowerShellInvoke");
                throw new PowerShellException(err, pipelineStoppedException);
            }
            catch (MetadataException metadataException)
            {
                string err = "Internal error in PowerShell operation: Error while generating metadata for dynamic parameters.";
                Logger.LogError(err, metadataException, "PowerShellInvoke");
                throw new PowerShellException(err, metadataException);
            }
            catch (RuntimeException runtimeException)
            {
                string err = "Internal error in PowerShell operation: Runtime Exception.";
                Logger.LogError(err, runtimeException, "PowerShellInvoke");
                throw new PowerShellException(err, runtimeException);
            }
            catch (ScriptCallDepthException scriptCallDepthException)
            {
                string err = "Internal error in PowerShell operation: Too deep recursion.";
                Logger.LogError(err, scriptCallDepthException, "PowerShellInvoke");
                throw new PowerShellException(err, scriptCallDepthException);
            }
            catch (SecurityException securityException)
            {
                string err = "Internal error in PowerShell operation: CLR Security exception.";
                Logger.LogError(err, securityException, "PowerShellInvoke");
                throw new PowerShellException(err, securityException);
            }
            catch (Exception generalException)
            {
                string err = "Internal error in PowerShell operation: General Exception.";
                Logger.LogError(err, generalException, "PowerShellInvoke");
                throw new PowerShellException(err, generalException);
            }
            finally
            {
                Logger.LogExit("PowerShellInvoke");
            }
        }


        /// <summary>
        /// Gets the deployment configuration file for the given server package. 
        /// Will return null if the ServerPoshManager is not initialized, otherwise will throw an exception.
        /// </summary>
        /// <param name="packageGuid">The package Guid.</param>
        /// <param name="versionGuid">The version Guid.</param>
        /// <returns>Returns the deployment configuration file for the given server package.</returns>
        public string GetDeployConfig(string packageGuid, string versionGuid)
        {
            Logger.LogEntry("GetDeployConfig");
            try
            {
                if (m_Initialized == false)
                {
                    Logger.LogMessage("The Server Manager is not initialized.", "GetDeployConfig");

                    return null;
                }

                m_PowerShellAppVServer.Commands.Clear();
                m_PowerShellAppVServer.AddCommand("Get-AppvServerPackageDeploymentConfiguration");
                m_PowerShellAppVServer.AddParameter("PackageId", packageGuid);
                m_PowerShellAppVServer.AddParameter("VersionId", versionGuid);

                Collection<PSObject> results = PowerShellInvoke();

                return results[0].ToString();
            }
            finally
            {
                Logger.LogExit("GetDeployConfig");
            }
        }

        /// <summary>
        /// Gets the user configuration file for the given server package. 
        /// Will return null if the ServerPoshManager is not initialized, otherwise will throw an exception.
        /// </summary>
        /// <param name="packageName">The package name.</param>
        /// <param name="userGroup">The user group.</param>
        public string GetUserConfig(string packageName, string userGroup)
        {
            Logger.LogEntry("GetUserConfig");
            try
            {
                if (m_Initialized == false)
                {
                    Logger.LogMessage("The Server Manager is not initialized.", "GetUserConfig");

                    return null;
                }

                m_PowerShellAppVServer.Commands.Clear();
                m_PowerShellAppVServer.AddCommand("Get-AppvServerPackageUserConfiguration");
                m_PowerShellAppVServer.AddParameter("Name", packageName);
                m_PowerShellAppVServer.AddParameter("Group", userGroup);

                Collection<PSObject> results = PowerShellInvoke();
                
                if (results.Count == 0)
                {
                    string err = string.Format(CultureInfo.InvariantCulture, "AppVPackage with packageName: {0} does not have any specific configuration file for userGroup: {1}", packageName, userGroup);
                    Logger.LogError(err, null, "GetUserConfig");
                    throw new CmdletInvocationException(err);
                }
                else
                {
                     return results[0].ToString();
                }
            }
            finally
            {
                Logger.LogExit("GetUserConfig");
            }

        }

        /// <summary>
        /// Gets the user configuration file for the given server package. 
        /// Will return null if the ServerPoshManager is not initialized, otherwise will throw an exception.
        /// </summary>
        /// <param name="packageGuid">The package Guid.</param>  
        /// <param name="versionGuid">The version Guid.</param>    
        /// <param name="userGroup">The user group.</param>
        public string GetUserConfig(string packageGuid, string versionGuid, string userGroup)
        {
            Logger.LogEntry("GetUserConfig");
            try
            {
                if (m_Initialized == false)
                {
                    Logger.LogMessage("The Server Manager is not initialized.", "GetUserConfig");

                    return null;
                }

                m_PowerShellAppVServer.Commands.Clear();
                m_PowerShellAppVServer.AddCommand("Get-AppvServerPackageUserConfiguration");
                m_PowerShellAppVServer.AddParameter("PackageId", packageGuid);
                m_PowerShellAppVServer.AddParameter("VersionId", versionGuid);
                m_PowerShellAppVServer.AddParameter("Group", userGroup);

                Collection<PSObject> results = PowerShellInvoke();

                if (results.Count == 0)
                {
                    string err = string.Format(CultureInfo.InvariantCulture, "AppVPackage with packageGuid: {0} versionGuid: {1} does not have any specific configuration file for userGroup: {2}", packageGuid, versionGuid, userGroup);
                    Logger.LogError(err, null, "GetUserConfig");
                    throw new CmdletInvocationException(err);
                }
                else
                {
                    return results[0].ToString();
                }
            }
            finally
            {
                Logger.LogExit("GetUserConfig");
            }

        }

        /// <summary>
        /// Gets the deployment configuration file for the given server package. 
        /// Will return null if the ServerPoshManager is not initialized, otherwise will throw an exception.
        /// </summary>
        /// <param name="packageName">The package name.</param>
        public string GetDeployConfig(string packageName)
        {
            Logger.LogEntry("GetDeployConfig");
            try
            {
                if (m_Initialized == false)
                {
                    Logger.LogMessage("The Server Manager is not initialized.", "GetDeployConfig");

                    return null;
                }

                m_PowerShellAppVServer.Commands.Clear();
                m_PowerShellAppVServer.AddCommand("Get-AppvServerPackageDeploymentConfiguration");
                m_PowerShellAppVServer.AddParameter("Name", packageName);

                Collection<PSObject> results = PowerShellInvoke();

                return results[0].ToString();
            }
            finally
            {
                Logger.LogExit("GetDeployConfig");
            }

        }

        /// <summary>
        /// Reads the given property of a PowerShell object as an array of strings.
        /// </summary>
        /// <param name="poshObject">The PowerShell object.</param>
        /// <param name="propertyName">The name of the property to read.</param>
        /// <returns>Returns the property values, or null if the property could not be read.</returns>
        private static string[] StringFromPSObject(PSObject poshObject, string propertyName)
        {
            Logger.LogEntry("StringFromPSObject");

            try
            {
                string[] returnData = null;

                // As user groups and app ids are now stored in an arraylist instead of 
                // of a string, we need to have this check.
                ArrayList arrayListHolder = null;
                arrayListHolder = (ArrayList)((PSObject)poshObject.Properties[propertyName].Value).BaseObject;
                returnData = new string[arrayListHolder.Count];
                returnData = arrayListHolder.ToArray(typeof(string)) as string[];

                return returnData;
            }
            catch (System.InvalidCastException bcae)
            {
                Logger.LogError("Exception was caught and ignored", bcae, "StringFromPSObject");

                // For some app packages, the application id is not in the arraylist, hence we got a cast exception.
                // In that case, test it as string instead of ArrayList.
                return new string[] { poshObject.Properties[propertyName].Value.ToString() };
            }
            catch (System.NullReferenceException nex)
            {
                Logger.LogError("Exception was caught and ignored", nex, "StringFromPSObject");

                // Object may have been lost somewhere along the line, outright fail.
                return null;
            }
            finally
            {
                Logger.LogExit("StringFromPSObject");
            }
        }


        /// <summary>
        /// Gets the total number of packages that have Enabled set to true.
        /// </summary>
        /// <returns>Returns the number of packages that are enabled.</returns>
        public int GetPackageEnabledCount()
        {
            Logger.LogEntry("GetPackageEnabledCount");
            try
            {
                if (m_Initialized == false)
                {
                    Logger.LogMessage("The Server Manager is not initialized.", "GetPackageEnabledCount");

                    return 0;
                }
                string powerShellQuery = "(Get-AppVServerPackage |where {$_.Enabled -eq $true} |measure).count";
                m_PowerShellAppVServer.Commands.Clear();
                m_PowerShellAppVServer.AddScript(powerShellQuery);
                Collection<PSObject> results = PowerShellInvoke();

                if (results.Count == 0)
                {
                    Logger.LogError("number of package objects is zero", null, "GetPackageEnabledCount");

                }
                int count = 0;
                if (int.TryParse(results[0].ToString(), out count))
                {
                    return count;
                }
                else
                {
                    throw new CmdletInvocationException(String.Format(CultureInfo.InvariantCulture, "invalid number {0} for packages found on server", count));
                }
            }
            finally
            {
                Logger.LogExit("GetPackageEnabledCount");
            }
        }

        /// <summary>
        /// Gets single Server App V Package specified by Package Guid.
        /// </summary>
        /// <param name="packageGuid">Guid of the package.</param>
        /// <param name="packageServerId">Server id of the package.</param>
        public AppVServerPackage GetAppVPackage(string packageGuid, string packageServerId)
        {
            AppVServerPackage retserverpackage = null;

            // query for package properties from specific package
            string powerShellQuery = string.Format(CultureInfo.InvariantCulture, "$a=Get-AppVServerPackage -PackageId '{0}'", System.Management.Automation.Language.CodeGeneration.EscapeSingleQuotedStringContent(packageGuid ?? string.Empty));
            powerShellQuery = powerShellQuery + @"
              $output = @()
              
              for($i=0;$i -lt $a.count;$i++)
              {
                    $packagedata = New-Object PSObject |  select Id, PackageName, PackageGuid , VersionGuid, Version, Enabled, PackageLocation , AppName, AppId, Users, Description
                    $output += $packagedata   

                    $output[$i].AppName= $a[$i].applications.name
                    $output[$i].PackageGuid = $a[$i].PackageGuid
                    $output[$i].PackageName = $a[$i].Name
                    $output[$i].AppId= $a[$i].applications.appid
                    $output[$i].Users = $a[$i].Entitlements.GroupName
                    $output[$i].PackageLocation =  $a[$i].PackageUrl
                    $output[$i].Id =  $a[$i].Id
                    $output[$i].VersionGuid =  $a[$i].VersionGuid
                    $output[$i].Enabled = $a[$i].Enabled
                    $output[$i].Version = $a[$i].Version
                    $output[$i].Description = $a[$i].Description
              }
              Write-Output $output";

            FileLogger.TraceMessage(string.Format(CultureInfo.InvariantCulture, "GetAppVPackage:Looking for Package Guid {0} Package Id {1} ",
                    packageGuid, packageServerId), Globals.ModuleName);
            m_PowerShellAppVServer.Commands.Clear();
            m_PowerShellAppVServer.AddScript(powerShellQuery);
            Collection<PSObject> results = PowerShellInvoke();

            if (results.Count == 0)
            {
                // No package found for the specified appID.
                return null;

            }
            else
            {
                // we may found more than 1 package for the given packageGuid. But this is an unlikely case. check for things like null reference etc.
                foreach (PSObject obj in results)
                {
                    // get the package server id.
                    string packageServerIdFound = obj.Properties["Id"].Value.ToString();
                    FileLogger.TraceMessage(string.Format(CultureInfo.InvariantCulture, "GetAppVPackage:Read Package Id {0} ",
                    packageServerIdFound), Globals.ModuleName);

                    if (packageServerIdFound == packageServerId) //check for the package Id
                    {
                        try
                        {
                            Dictionary<string, string> dictionaryAppIdPackageName = new Dictionary<string, string>();
                            List<string> disabledappids = new List<string>();
                            dictionaryAppIdPackageName.Clear();
                            disabledappids.Clear();
                            // append packageGuid and Id to set up unique key
                            string serverId = obj.Properties["Id"].Value.ToString();
                            string packageID_packageServerId = string.Empty;
                            string foundPackageGuid = obj.Properties["PackageGuid"].Value.ToString();
                            string versionGuid = obj.Properties["VersionGuid"].Value.ToString();
                            string version = obj.Properties["Version"].Value.ToString();
                            string description = obj.Properties["Description"].Value == null ? string.Empty : obj.Properties["Description"].Value.ToString();
                            StringBuilder keyBuilder = new StringBuilder();
                            keyBuilder.Append(foundPackageGuid).Append('_').Append(serverId);
                            packageID_packageServerId = keyBuilder.ToString();
                            // read package name
                            string packageName = obj.Properties["PackageName"].Value.ToString();
                            string packageLocation = obj.Properties["PackageLocation"].Value.ToString();
                            // read application name and application id from package
                            string[] rgsPackageAppNames = StringFromPSObject(obj, "AppName");
                            string[] rgsPackageAppIds = StringFromPSObject(obj, "AppId");
                            //fill the entries
                            string[] userGroups = StringFromPSObject(obj, "Users");
                            for (int i = 0; i < rgsPackageAppNames.Length; ++i)
                            {
                                dictionaryAppIdPackageName.Add(rgsPackageAppIds[i], rgsPackageAppNames[i]);
                            }

                            retserverpackage = new AppVServerPackage(
                                                packageName,
                                                foundPackageGuid,
                                                versionGuid,
                                                version,
                                                serverId,
                                                packageLocation,
                                                dictionaryAppIdPackageName,
                                                userGroups,
                                                description);
                            // finally, add the AppVServerPackage item to dictionary
                            m_setAppVPackages.Add(packageID_packageServerId, retserverpackage);
                            break;
                        }
                        catch(System.Exception cex)
                        {
                            Logger.LogMessage("Exception during GetAppVPackage : {0}", cex.Message);
                        }
                        
                    }

                }
            }

            if (retserverpackage == null)
            {
                // Package with a given Guid and server id not found on server.
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Package with Guid {0} and Server Id {1} not found on server", packageGuid, packageServerId), Globals.ModuleName);
            }
            return retserverpackage;
        }


        /// <summary>
        /// Gets all Server Package Objects.
        /// </summary>
        public AppVServerPackage[] GetAppVPackages()
        {
            Logger.LogEntry("GetAppVPackages");
            try
            {
                if (m_Initialized == false)
                {
                    return null;
                }

                // Clear the dictionary before we add new package from get-appVServerpackages 
                //in inherited client and POSH server objects.
                if (m_setAppVPackages.Count != 0)
                {
                    m_setAppVPackages.Clear();
                }

                m_PowerShellAppVServer.Commands.Clear();

                // query for package information | get package name | package guid | packagecontent path | application name | application id of each package
                // Also check the Userconfig for each Package. This part is actually used to figure out which applications are disabled for this package.
                // We need to add the disabled Ids to disabledappid property. For this we will have to go through Deployment config and all perusergroup user configs.
                //AppsPublishing uses the AppDisabledIds property to check which Applications are Disabled.
                m_PowerShellAppVServer.AddScript(@"$a=get-appvserverpackage 
                $output = @()

                $cnenabledpackage = 0


                for($i=0;$i -lt $a.count;$i++)
                {
                    if($a[$i].Enabled -eq $false -or $a[$i].Entitlements.GroupName.Count -eq 0 -or $a[$i].applications.count -eq 0)
                    {
                        #skip disabled apps. 
                        continue
                    }

                    $packagedata = New-Object PSObject |  select Id, PackageName, PackageGuid , VersionGuid, Version, Enabled, PackageLocation, AppName, AppId, Users, DisabledAppIds, Description
                    $output += $packagedata    
                    $output[$cnenabledpackage].AppName= $a[$i].applications.name
                    $output[$cnenabledpackage].PackageGuid = $a[$i].PackageGuid
                    $output[$cnenabledpackage].PackageName = $a[$i].Name
                    $output[$cnenabledpackage].AppId= $a[$i].applications.appid
                    $output[$cnenabledpackage].Users = $a[$i].Entitlements.GroupName
                    $output[$cnenabledpackage].PackageLocation =  $a[$i].PackageUrl
                    $output[$cnenabledpackage].Id =  $a[$i].Id
                    $output[$cnenabledpackage].VersionGuid =  $a[$i].VersionGuid
                    $output[$cnenabledpackage].Enabled = $a[$i].Enabled
                    $output[$cnenabledpackage].Version = $a[$i].Version
                    $output[$cnenabledpackage].Description = $a[$i].Description
    

                    #used to keep track whether all users had custom config or not.
                    $userconfigcount = 0

                    #Keeps track of applications disabled for earlier UserConfig runs
                    $prevlist = 'Begin'
                    $applist = $null

                    #Check if any of the user groups have associated config. If yes then skip to next package.
                    for($j=0;$j -lt $output[$cnenabledpackage].Users.count;$j++)
                    {
     
                        try 
                        {
            
                            if ($output[$cnenabledpackage].Users.count -eq 1)
                            {                
                                $usergroup = $output[$cnenabledpackage].Users
               
                            }
                            else
                            {
                                $usergroup = $output[$cnenabledpackage].Users[$j]
                            }

                            [xml]$userconfig = Get-AppvServerPackageUserConfiguration $output[$cnenabledpackage].PackageGuid   -VersionID $output[$cnenabledpackage].VersionGuid -Group $usergroup -ErrorAction Stop            

                            #list of applications disabled for this user group
                            $applist = $userconfig.UserConfiguration.Applications.application | where-object {$_.enabled -eq $false} | select-object @('id')            
                            $applist = $applist.Id

                            if ($prevlist -ne 'Begin')
                            {
                                #if given user config does not have any apps disabled then reset the prevlist
                                if($applist -eq $null)
                                {
                                    $prevlist = $null
                                }
                                else
                                {
                                    #select common applications
                                    $prevlist = foreach($appid in $prevlist)
                                                {                
                                                    $applist | Where-Object {$_ -eq $appid}
                                                }
                                }
                                
                            }
                            else 
                            {                    
                                #Set this only for the first iteration.             
                                $prevlist = $applist      
                            }

                            #we have not seen any exception
                            $userconfigcount += 1
                        
                        }
                        catch [Exception]
                        {            
                            $exception = $true
                        }

                        #last iteration. Do you work.
                        if( $j +1 -eq $output[$cnenabledpackage].Users.count)
                        {
                            #Here a package has no custom config for any user
                            if($userconfigcount -eq 0)
                            {
                                #last user record. This package does not have any custom users
                                #check which apps are enabled in default config. add only those
                                #applications to app list
                                [xml]$deployconfig = Get-AppvServerPackageDeploymentConfiguration $output[$cnenabledpackage].PackageGuid -VersionID $output[$cnenabledpackage].VersionGuid

                                #read DeployConfiguration.applications property and filter out apps who are disabled
                                $applist = $deployconfig.DeploymentConfiguration.UserConfiguration.Applications.application | where-object {$_.enabled -eq $false}

                                if($applist -ne $null)
                                {
                                    #we will add to disabled apps list
                                    $output[$cnenabledpackage].DisabledAppIds = $applist.Id
                                }
                                else
                                {
                                    $output[$cnenabledpackage].DisabledAppIds = $null
                                }
                             }
            
                            #Here a package has custom config for all users
                            #if an application is enabled in deploy config but disabled for all users. add it to disabledapplist
                            if($userconfigcount -eq $output[$cnenabledpackage].Users.count)
                            {
                                #all users have their custom config file. Search for a common application.
                                if($output[$cnenabledpackage].DisabledAppIds -ne $null)                                
                                {
                                    $enabledapps = Compare-Object $output[$cnenabledpackage].AppId $output[$cnenabledpackage].DisabledAppIds -PassThru
                                }
                                else
                                {
                                    $enabledapps = $output[$cnenabledpackage].AppId
                                }

                                #select common applications between enabledlist and prevlist.
                                $output[$cnenabledpackage].DisabledAppIds += 
                                foreach($appid in $prevlist)
                                            {                
                                                $enabledapps | Where-Object {$_ -eq $appid}
                                            }
                            }            
                        }        
                    }
                    #next package
                    $cnenabledpackage ++
                }
                Write-Output $output");

                Collection<PSObject> results = PowerShellInvoke();

                Logger.LogMessage("Fetching package details.", "GetAppVPackages");
                foreach (PSObject obj in results)
                {
                    // packageguid_packageserverid is used as hash key in dictionary, this is to 
                    // differentiate between 2 packages with same packageguid which are on different 
                    // Publishing servers.
                    // Application Id and Application name which are part of a package is also stored in dictionary.
                    Dictionary<string, string> dictionaryAppIdPackageName = new Dictionary<string, string>();
                    List<string> appIdsDisabledForAllUsers = new List<string>();

                    try
                    {
                        dictionaryAppIdPackageName.Clear();
                        appIdsDisabledForAllUsers.Clear();

                        // Read package GUID and server id.
                        string packageserverid = obj.Properties["Id"].Value.ToString();
                        string packageGuid = obj.Properties["PackageGuid"].Value.ToString();
                        string versionGuid = obj.Properties["VersionGuid"].Value.ToString();
                        string version = obj.Properties["Version"].Value.ToString();
                        string description = obj.Properties["Description"].Value == null ? string.Empty : obj.Properties["Description"].Value.ToString();

                        // append packageGuid and Id to set up unique key
                        StringBuilder keyBuilder = new StringBuilder();
                        keyBuilder.Append(packageGuid).Append('_').Append(packageserverid);
                        string packageGuid_packageServerId = keyBuilder.ToString();

                        // read package name
                        string packageName = obj.Properties["PackageName"].Value.ToString();
                        string packageContentPath = obj.Properties["PackageLocation"].Value.ToString();

                        // read application name and application id from package
                        string[] rgsPackageAppNames = StringFromPSObject(obj, "AppName");
                        string[] rgsPackageAppIds = StringFromPSObject(obj, "AppId");
                        string[] users = StringFromPSObject(obj, "Users");
                        string[] disabledAppIds = StringFromPSObject(obj, "DisabledAppIds");

                        if (disabledAppIds != null)
                        {
                            foreach (string s in disabledAppIds)
                                appIdsDisabledForAllUsers.Add(s);
                        }
                            

                        //fill the entries
                        for (int i = 0; i < rgsPackageAppNames.Length; ++i)
                        {
                            if (appIdsDisabledForAllUsers.Find(delegate(string id) { return id == rgsPackageAppIds[i]; }) == null)
                                dictionaryAppIdPackageName.Add(rgsPackageAppIds[i], rgsPackageAppNames[i]);
                        }

                        // finally, add the AppVServerPackage item to dictionary
                    
                        AppVServerPackage serverpackage = new AppVServerPackage(
                           packageName,
                           packageGuid,
                           versionGuid,
                           version,
                           packageserverid,
                           packageContentPath,
                           dictionaryAppIdPackageName,
                           users,
                           description);

                        m_setAppVPackages.Add(packageGuid_packageServerId, serverpackage);

                    }
                    catch (InvalidCastException ice)
                    {
                        String err = "Invalid Cast Exception occcurred.";
                        Logger.LogError(err, ice, "GetAppVPackages");
                        throw new InternalException(err, ice);
                    }
                    catch (ArgumentException argex)
                    {
                        String err = "Invalid argument. (Perhaps duplicated entries in Dictionary)";
                        Logger.LogError(err, argex, "GetAppVPackages");
                        throw new InternalException(err, argex);
                    }
                    catch (NullReferenceException nullref)
                    {

                        String err = "Null Reference Exception occcurred.";
                        Logger.LogError(err, nullref, "GetAppVPackages");
                        throw new InternalException(err, nullref);
                    }
                    catch (Exception generalEx)
                    {

                        String err = "General Exception occcurred.";
                        Logger.LogError(err, generalEx, "GetAppVPackages");
                        throw new InternalException(err, generalEx);
                    }
                }

                return m_setAppVPackages.Values.ToArray<AppVServerPackage>();
            }
            finally
            {
                Logger.LogExit("GetAppVPackages");
            }
        }

        /// <summary>
        /// Closes the PowerShell instance.
        /// </summary>
        public void CloseServerSession()
        {
            if ((m_rspaceMgmtServer != null) && (m_rspaceMgmtServer.RunspaceStateInfo.State == RunspaceState.Opened))
                m_rspaceMgmtServer.Close();
        }
    }
}
