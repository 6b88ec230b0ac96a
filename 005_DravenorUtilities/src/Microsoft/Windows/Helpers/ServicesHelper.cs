/*
 * Manages Windows services in three ways: it stops, starts and pauses them by name through
 * ServiceController, creates and deletes them through the advapi32 Service Control Manager
 * functions, and reads or writes an integer value in a per-service registry key under
 * HKEY_LOCAL_MACHINE. The native install and uninstall paths close every handle they have opened
 * before each return. The controller methods swallow all exceptions, while the registry methods
 * turn failures into -1 or false.
 */
using Microsoft.Win32;
using System;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Management;
namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    public static class ServicesHelper
    {
        /// <summary>
        /// Access rights, service type, start type and error-control flags passed to the native
        /// calls below; the values match the Win32 constants of the same names.
        /// </summary>
        private const int SC_MANAGER_CREATE_SERVICE = 0x0002;
        private const int GENERIC_WRITE = 0x40000000;
        private const int SERVICE_ALL_ACCESS = 0xF01FF;
        private const int SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        private const int SERVICE_AUTO_START = 0x00000002;
        private const int SERVICE_ERROR_NORMAL = 0x00000001;
        private const int DELETE = 0x10000;

        #region Imported dll function using
        [DllImport("advapi32.dll")]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);
        [DllImport("Advapi32.dll")]
        public static extern IntPtr CreateService(IntPtr SC_HANDLE, string lpSvcName, string lpDisplayName, int dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName, string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);
        [DllImport("advapi32.dll")]
        public static extern void CloseServiceHandle(IntPtr SCHANDLE);
        /// <summary>
        /// Shares its name with the managed StartService(string) below and differs only by
        /// signature; a nonzero return means success.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int StartService(IntPtr SVHANDLE, int dwNumServiceArgs, string lpServiceArgVectors);
        /// <summary>
        /// Despite its name, the third argument is the desired access mask, so UnInstallService
        /// passes DELETE here.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);
        [DllImport("advapi32.dll")]
        public static extern int DeleteService(IntPtr SVHANDLE);
        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        #endregion

        /// <summary>
        /// Stop only sends the request and does not wait for the stopped state; any exception, such
        /// as an unknown name or a service that is not running, is discarded, so the caller gets no
        /// result.
        /// </summary>
        public static void StopService(string ServiceName)
        {
            try
            {
                ServiceController sc = new ServiceController(ServiceName);
                sc.Stop();
            }
            catch (Exception)
            {
            }
        }
        public static void StartService(string ServiceName)
        {
            try
            {
                ServiceController sc = new ServiceController(ServiceName);
                sc.Start();
            }
            catch (Exception)
            {
            }
        }
        public static void PauseService(string ServiceName)
        {
            try
            {
                ServiceController sc = new ServiceController(ServiceName);
                sc.Pause();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The controller is created and closed at once, which releases only its own handle and
        /// leaves the service running as before.
        /// </summary>
        public static void CloseService(string ServiceName)
        {
            try 
            { 
                ServiceController sc = new ServiceController(ServiceName); 
                sc.Close(); 
            } 
            catch (Exception) 
            { 
            }
        }
        /// <summary>
        /// Returns -1 when the key is missing, when the value is absent or when anything throws;
        /// otherwise it returns the stored number, for example a DWord 2 becomes "2" and then 2.
        /// </summary>
        public static int GetSvcStartUpStatus(string serviceName)
        {
            int retValue;
            try
            {
                using (RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(StringTable.bs(-1912566704) + serviceName))
                {
                    if (rkSub == null)
                    {
                        return -1;
                    }
                    // The -1 default makes an absent value come back as -1 through the same parse,
                    // and a non-numeric value throws into the catch below.
                    retValue = int.Parse(rkSub.GetValue(StringTable.bs(-1912566849), -1).ToString());
                    rkSub.Close();
                }
            }
            catch (Exception)
            {
                retValue = -1;
            }
            return retValue;
        }
        /// <summary>
        /// The key is opened writable and startupStatus is written unchecked as a DWord; a missing
        /// key or any exception, such as lacking write access to HKLM, yields false.
        /// </summary>
        public static bool SetSvcStartUpStatus(string serviceName, int startupStatus)
        {
            bool retValue = true;
            try
            {
                using (RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(StringTable.bs(-1912566704) + serviceName, true))
                {
                    if (rkSub == null)
                    {
                        return false;
                    }
                    rkSub.SetValue(StringTable.bs(-1912566849), startupStatus, RegistryValueKind.DWord);
                    rkSub.Close();
                }
            }
            catch (Exception)
            {
                retValue = false;
            }
            return retValue;
        }
        /// <summary>
        /// Returns true only when both creation and start succeed; if the start fails, the created
        /// service stays registered, so a repeat call with the same name then fails at
        /// CreateService.
        /// </summary>
        public static bool InstallService(string svcPath, string svcName, string svcDispName)
        {
            try
            {
                //* opens the service control manager.
                IntPtr a = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);

                // SERVICE_ALL_ACCESS je vec napisano vrednost 983551->0xF01FF

                //* This below fucntion actuall creats the service.
                if (a != IntPtr.Zero)
                {
                    // Registers an own-process, auto-start service with no load-order group, tag,
                    // dependencies, account or password; a null account means Win32 runs it as
                    // LocalSystem.
                    IntPtr b = CreateService(a, svcName, svcDispName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS, SERVICE_AUTO_START, SERVICE_ERROR_NORMAL, svcPath, null, 0, null, null, null);
                    // Error Check
                    if (b == IntPtr.Zero)
                    {
                        CloseServiceHandle(a);
                        return false;
                    }
                    // Starts the Service.
                    if (StartService(b, 0, null) == 0)
                    {
                        CloseServiceHandle(b);
                        CloseServiceHandle(a);
                        return false;
                    }
                    CloseServiceHandle(b);
                    CloseServiceHandle(a);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Opens the service with DELETE access only, then marks it for deletion.
        /// </summary>
        public static bool UnInstallService(string svcName)
        {
            IntPtr sc = OpenSCManager(null, null, GENERIC_WRITE);
            // SERVICE_ALL_ACCESS depcricated use a different value.
            if (sc != IntPtr.Zero)
            {
                IntPtr svc = OpenService(sc, svcName, DELETE);
                if (svc != IntPtr.Zero)
                {
                    int i = DeleteService(svc);
                    // The service handle is closed before the result is checked, because Win32
                    // removes a service marked for deletion only once every open handle to it has
                    // been closed.
                    CloseServiceHandle(svc);
                    if (i != 0)
                    {
                        CloseServiceHandle(sc);
                        return true;
                    }
                    CloseServiceHandle(sc);
                    return false;
                }
                CloseServiceHandle(sc);
                return false;
            }
            return false;
        }
    }
}
