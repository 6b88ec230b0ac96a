/*
 * Resolves a remote host through DNS, by name or by IP, and can then open a WMI connection to it
 * and read its operating system caption; it also runs WMI queries over that connection. A caller
 * sets ServerName or IPAddress, and optionally credentials, namespace and WmiCheck, then calls
 * Poll, which runs Run on a worker thread while pumping the UI message loop until that thread
 * ends. Run calls ResolveIP when a name is set and ResolveName otherwise; each one resets the
 * status fields, queries DNS, and calls Connect only when WmiCheck is on and the host was not
 * online before this poll. Connect builds the ManagementScope that ExecWmiQuery later clones.
 * Failures are recorded in HasErrors and ErrorMessage rather than thrown, except the
 * missing-target check in Run.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Manage WMI Queries
    /// </summary>
    public class WMIHelper
    {
        #region Declaration

        /// <summary>
        /// Indicates the remote wmi is enabled
        /// </summary>
        private Boolean _WmiEnabled = false;

        /// <summary>
        /// Indicates the remote computer is available
        /// </summary>
        private Boolean _IsOnline = false;

        /// <summary>
        /// Indicates the error status
        /// </summary>
        private Boolean _HasErrors = false;

        /// <summary>
        /// Indicates a poll in progress
        /// </summary>
        private Boolean _PollInProgress = false;

        /// <summary>
        /// Indicates to perform a wmi check
        /// </summary>
        private Boolean wbCheck = true;

        /// <summary>
        /// The remote server name
        /// </summary>
        private string wsServerName = "";

        /// <summary>
        /// The remote server ip address
        /// </summary>
        private string wsIPAddress = "";

        /// <summary>
        /// The os version on remote pc
        /// </summary>
        private string wsOperatingSystem = "";

        /// <summary>
        /// Indicates the error message
        /// </summary>
        private string wsErrorMessage = "";

        /// <summary>
        /// The user name for the wmi connection
        /// </summary>
        private string wsUserName = "";

        /// <summary>
        /// The password for the wmi connection
        /// </summary>
        private string wsPassword = "";

        /// <summary>
        /// The remote wmi namespace
        /// </summary>
        private string wsWmiNamespace = "\\root\\CIMV2";

        /// <summary>
        /// The polling thread
        /// </summary>
        private Thread oPollThread = null;

        /// <summary>
        /// The wmi scope
        /// </summary>
        private ManagementScope oWmiScope = null;

        /// <summary>
        /// The wmi query
        /// </summary>
        private ManagementObjectSearcher oWmiSearch = null;

        /// <summary>
        /// The wmi query results
        /// </summary>
        private ManagementObjectCollection oWmiResults = null;

        #endregion Declaration

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public WMIHelper()
        {
        }

        #endregion Constructors

        #region Public (properties)

        /// <summary>
        /// Get or Sets computer name
        /// </summary>
        public string ServerName
        {
            get
            {
                return wsServerName;
            }
            set
            {
                wsServerName = value;
            }
        }

        /// <summary>
        /// Get or Sets IP address
        /// </summary>
        public string IPAddress
        {
            get
            {
                return this.wsIPAddress;
            }
            set
            {
                // IPAddress.Parse throws on text that is not an address, so nothing is stored in
                // that case; otherwise the canonical text form of the address is kept.
                this.wsIPAddress = System.Net.IPAddress.Parse(value).ToString();
            }
        }

        /// <summary>
        /// Get or Sets check for remote wmi
        /// </summary>
        public Boolean WmiCheck
        {
            get
            {
                return this.wbCheck;
            }
            set
            {
                this.wbCheck = value;
            }
        }

        /// <summary>
        /// Get or set the WmiNamespace
        /// </summary>
        public string WmiNamespace
        {
            get
            {
                return this.wsWmiNamespace;
            }
            set
            {
                this.wsWmiNamespace = value;
            }
        }

        /// <summary>
        /// Get or set the UserName
        /// </summary>
        public string UserName
        {
            get
            {
                return this.wsUserName;
            }
            set
            {
                this.wsUserName = value;
            }
        }

        /// <summary>
        /// Set the Password
        /// </summary>
        public string Password
        {
            // Write-only: the value is used only when Connect builds the connection options.
            set
            {
                this.wsPassword = value;
            }
        }

        /// <summary>
        /// Check OS version
        /// </summary>
        public string OperatingSystem
        {
            get
            {
                return this.wsOperatingSystem;
            }
        }

        /// <summary>
        /// Return online status
        /// </summary>
        public Boolean IsOnLine
        {
            get
            {
                return this._IsOnline;
            }
        }

        /// <summary>
        /// Return error status
        /// </summary>
        public Boolean HasErrors
        {
            get
            {
                return this._HasErrors;
            }
        }

        /// <summary>
        /// Return error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.wsErrorMessage;
            }
        }

        /// <summary>
        /// Return poll status
        /// </summary>
        public Boolean PollInProgress
        {
            get
            {
                return this._PollInProgress;
            }
        }

        /// <summary>
        /// Return wmi status
        /// </summary>
        public Boolean WmiEnabled
        {
            get
            {
                return this._WmiEnabled;
            }
        }

        /// <summary>
        /// Return ManagementScope
        /// </summary>
        public System.Management.ManagementScope WmiScope
        {
            get
            {
                return this.oWmiScope;
            }
        }

        #endregion Public (properties)

        #region Public (methods)

        /// <summary>
        /// Start a wmi poll thread
        /// </summary>
        public void Poll()
        {
            // Application.DoEvents below can run UI handlers that call Poll again; this flag makes
            // such a nested call return at once instead of starting a second thread.
            if (!this._PollInProgress)
            {
                this._PollInProgress = true;
                this.oPollThread = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
                this.oPollThread.Start();
                // Poll returns only after the worker ends, so the result properties can be read as
                // soon as it returns, while the pumped message loop keeps the calling UI
                // responsive.
                while (this.oPollThread.IsAlive)
                {
                    Application.DoEvents();
                }
                this.oPollThread = null;
                this._PollInProgress = false;
            }
        }

        /// <summary>
        /// The main thread
        /// </summary>
        private void Run()
        {
            // This runs on the worker thread, so the exception does not reach the code that called
            // Poll.
            if (this.wsServerName == "" && this.wsIPAddress == "")
                throw new Exception("Setting server or ip properties is required by the WMIHelper");

            // A server name wins when both are set; ResolveIP then replaces any stored IP with one
            // taken from DNS.
            if (this.wsServerName != "")
            {
                this.ResolveIP();
            }
            else
            {
                this.ResolveName();
            }
        }

        /// <summary>
        /// Resolve server name from IP
        /// </summary>
        private void ResolveName()
        {
            System.Net.IPHostEntry oDNSHost;
            Boolean bWasOnline;

            bWasOnline = this._IsOnline;

            // Cleared before the lookup, so a failed lookup leaves ServerName empty and the next
            // Poll resolves from the IP again.
            this.wsServerName = "";
            this.wsErrorMessage = "";
            this._IsOnline = false;
            this._HasErrors = false;
            try
            {
                oDNSHost = System.Net.Dns.GetHostEntry(this.wsIPAddress);
                // An empty address list throws here and ends in the general catch, which marks an
                // error.
                if (oDNSHost.AddressList[0] != null)
                {
                    this._IsOnline = true;
                }
                this.wsServerName = oDNSHost.HostName;
            }
            catch (ArgumentNullException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return;
            }
            catch (SocketException ex)
            {
                // A host that DNS cannot resolve counts as offline, not as an error: the message
                // is set but HasErrors stays false.
                this.wsErrorMessage = ex.Message;
                return;
            }
            catch (SecurityException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return;
            }
            catch (Exception ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return;
            }
            if (this.wbCheck == true)
            {
                // Connect runs only on an offline-to-online change; a host that was already online
                // at the previous poll is not reconnected.
                if (this._IsOnline & this._IsOnline & bWasOnline == false)
                {
                    this.Connect();
                }
            }
        }

        /// <summary>
        /// Resolve IP from server name
        /// </summary>
        private void ResolveIP()
        {
            IPHostEntry oDNSHost;
            Boolean bWasOnline;

            bWasOnline = this._IsOnline;

            // Cleared first, so if no address below matches the prefixes, IPAddress stays empty
            // even though the host is marked online.
            this.wsIPAddress = "";
            this.wsErrorMessage = "";
            this._IsOnline = false;
            this._HasErrors = false;
            try
            {
                oDNSHost = Dns.GetHostEntry(this.wsServerName);
                foreach (var oIP in oDNSHost.AddressList)
                {
                    if (oIP.ToString().StartsWith("10.") |
                        oIP.ToString().StartsWith("172.") |
                        oIP.ToString().StartsWith("192.") |
                        oIP.ToString().StartsWith("169."))
                    {
                        this.wsIPAddress = oIP.ToString();
                        break;
                    }
                }
                if (oDNSHost.AddressList[0] != null)
                {
                    this._IsOnline = true;
                }
            }
            catch (ArgumentNullException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return;
            }
            catch (SocketException ex)
            {
                // As in ResolveName, a DNS failure here leaves HasErrors false and records only
                // the message.
                this.wsErrorMessage = ex.Message;
                return;
            }
            catch (SecurityException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return;
            }
            catch (Exception ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return;
            }
            if (this.wbCheck == true)
            {
                if (this._IsOnline & this._IsOnline & bWasOnline == false)
                {
                    this.Connect();
                }
            }
        }

        /// <summary>
        /// Connect to wmi and check wmi status
        /// </summary>
        private void Connect()
        {
            ConnectionOptions oConnectionOptions;
            oConnectionOptions = new ConnectionOptions();
            oConnectionOptions.Impersonation = ImpersonationLevel.Impersonate;
            // Environment.OSVersion describes the local machine, so the authentication level
            // depends on the caller's OS and not on the remote host's.
            if (Environment.OSVersion.ToString().LastIndexOf("Microsoft Windows 2000") != -1)
            {
                oConnectionOptions.Authentication = AuthenticationLevel.Packet;
            }
            else
            {
                oConnectionOptions.Authentication = AuthenticationLevel.Connect;
            }
            // When explicit credentials are given, they are set on the connection options. WMI does not
            // accept user credentials on a connection to the local machine.
            if (this.wsUserName != "")
            {
                oConnectionOptions.Impersonation = ImpersonationLevel.Impersonate;
                oConnectionOptions.Username = this.wsUserName;
                oConnectionOptions.Password = this.wsPassword;
            }
            try
            {
                // Get the scope of the utility
                this.oWmiScope = new ManagementScope("\\\\" + this.wsServerName + this.wsWmiNamespace, oConnectionOptions);
                // This throws when the connection fails; the catch blocks below record the failure
                // without rethrowing it.
                this.oWmiScope.Connect();

                // Try to check if scope is connected..
                if (this.oWmiScope.IsConnected)
                {
                    this._WmiEnabled = true;
                    // The OS caption is read only over a scope that reports it is connected.
                    GetRemoteOsVersion();
                }
            }
            catch (COMException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (ManagementException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (SystemException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                // A message containing this marker is recorded without setting HasErrors, so
                // callers do not see it as an error.
                if (ex.Message.IndexOf("(error 1258)") != -1)
                {
                    this.wsErrorMessage = ex.Message;
                }
                else
                {
                    this._HasErrors = true;
                    this.wsErrorMessage = ex.Message;
                }
            }
            oConnectionOptions = null;
        }

        /// <summary>
        /// Get host version
        /// </summary>
        private void GetRemoteOsVersion()
        {
            try
            {
                // OS Version
                this.oWmiResults = this.ExecWmiQuery("Select * from Win32_OperatingSystem");
            }
            catch (ManagementException ex)
            {
                int errorCode = (int)ex.ErrorCode;
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (ArgumentNullException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (SocketException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (SecurityException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (COMException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            if (this.oWmiResults != null)
            {
                // If there are several instances, the caption of the last one is kept.
                foreach (ManagementObject oWmi in this.oWmiResults)
                {
                    this.wsOperatingSystem = oWmi.GetPropertyValue("Caption").ToString();
                }
                this.oWmiResults = null;
            }
            this.oWmiSearch = null;
        }

        /// <summary>
        /// Performs a wmi query
        /// </summary>
        /// <param name="cWmiQuery">The query</param>
        /// <returns>ManagementObjectCollection if successful</returns>
        public ManagementObjectCollection ExecWmiQuery(string cWmiQuery)
        {
            this.oWmiResults = null;
            try
            {
                // The searcher gets a clone of the scope, so the stored scope object is not shared
                // with the searcher.
                this.oWmiSearch = new ManagementObjectSearcher(this.oWmiScope.Clone(), new ObjectQuery(cWmiQuery));
                this.oWmiResults = this.oWmiSearch.Get();
                this.oWmiSearch = null;
            }
            catch (ManagementException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return this.oWmiResults;
            }
            catch (ArgumentNullException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return this.oWmiResults;
            }
            catch (SocketException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return this.oWmiResults;
            }
            catch (SecurityException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return this.oWmiResults;
            }
            catch (COMException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return this.oWmiResults;
            }
            catch (Exception ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
                return this.oWmiResults;
            }
            // Returns null after any failure, with the reason in ErrorMessage. Success does not
            // clear an error flag left by an earlier call.
            return this.oWmiResults;
        }

        /// <summary>
        /// Performs a wmi query
        /// </summary>
        /// <param name="cWmiQuery">The query</param>
        /// <returns>True if query has instances</returns>
        public Boolean ExecWmiQueryandCheckIfResult(string cWmiQuery)
        {
            Boolean RetVal = false;

            try
            {
                // Count enumerates the results. A null result from a failed query makes this line
                // throw, which ends in the final catch, so the method returns false.
                if (this.ExecWmiQuery(cWmiQuery).Count > 0)
                {
                    RetVal = true;
                }
            }
            catch (ManagementException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (ArgumentNullException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (SocketException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (SecurityException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (COMException ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                this._HasErrors = true;
                this.wsErrorMessage = ex.Message;
            }

            return RetVal;
        }

        #endregion Public (methods)
    }
}
