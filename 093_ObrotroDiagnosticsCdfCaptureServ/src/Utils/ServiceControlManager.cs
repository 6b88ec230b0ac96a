/*
 * Wraps Win32 service control, LSA account-rights and Credential Manager calls made through
 * NativeMethods. Each service method opens the manager on serverName, then the service with the
 * access it needs, both as SafeServiceHandle inside nested using blocks, so the service handle
 * closes before the manager handle. Queries that return variable-size data call the API twice:
 * first with a zero buffer to learn the size, then with an HGlobal buffer freed in a finally
 * block. Start, stop and wait methods poll QueryServiceStatus every 250 ms until a target state or
 * the timeout. Methods with a try/catch trace any exception and then either rethrow it or, under
 * noThrow, return a failure value. No state is shared between calls.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>
    /// Stateless helper: every method opens and closes its own handles, so calls need no set-up and
    /// can run in any order.
    /// </summary>
    internal static class ServiceControlManager
    {
        /// <summary>
        /// Returns the names of services that depend on serviceName, in any state, using the
        /// two-pass EnumDependentServices pattern. Under noThrow a failed enumeration returns null,
        /// but a manager that cannot be opened throws, because that check sits outside any try.
        /// </summary>
        public static string[] GetDependentServices(string serverName, string serviceName, bool noThrow)
        {
            using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
            {
                // The parameterless Win32Exception reads the last Win32 error, so it must be
                // thrown before any other native call can overwrite that error.
                if (scmHandle.IsInvalid)
                {
                    throw new System.ComponentModel.Win32Exception();
                }

                // SERVICE_ENUMERATE_DEPENDENTS is the only service right the enumeration needs.
                using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                    NativeMethods.SERVICE_ACCESS.SERVICE_ENUMERATE_DEPENDENTS))
                {
                    int bytesNeeded = 0;
                    int srvCount = 0;

                    // Pass a zero-length buffer to get the required buffer size
                    if (!NativeMethods.EnumDependentServices(srvHandle,
                        NativeMethods.SERVICE_STATES.SERVICE_STATE_ALL, IntPtr.Zero, 0, ref bytesNeeded, ref srvCount))
                    {
                        // For the sizing call, ERROR_MORE_DATA is the expected failure and means
                        // bytesNeeded now holds the required size; any other error is a real
                        // failure.
                        if (Marshal.GetLastWin32Error() != NativeMethods.ERROR_MORE_DATA)
                        {
                            if (noThrow) return null;
                            throw new System.ComponentModel.Win32Exception();
                        }
                    }

                    // Allocate a buffer for the required number of ENUM_SERVICE_STATUS structures
                    IntPtr pSrvBuffer = Marshal.AllocHGlobal(bytesNeeded);

                    try
                    {
                        // bytesNeeded is passed both as the buffer size and by ref, so it is
                        // updated again; srvCount receives the number of entries written.
                        if (!NativeMethods.EnumDependentServices(srvHandle,
                            NativeMethods.SERVICE_STATES.SERVICE_STATE_ALL,
                            pSrvBuffer,
                            bytesNeeded,
                            ref bytesNeeded,
                            ref srvCount))
                        {
                            if (noThrow) return null;
                            throw new System.ComponentModel.Win32Exception();
                        }

                        // srvCount comes from the second call; when it is 0 the loop below does
                        // not run and an empty array is returned.
                        string[] servicesList = new string[srvCount];

                        // The address is kept as Int64 so that the stepping below works for both
                        // 32-bit and 64-bit pointers.
                        Int64 srvPtr = pSrvBuffer.ToInt64();

                        for (Int32 i = 0; i < srvCount; i++)
                        {
                            // Get native ENUM_SERVICE_STATUS from unmanaged pointer
                            NativeMethods.ENUM_SERVICE_STATUS srv =
                                (NativeMethods.ENUM_SERVICE_STATUS)Marshal.PtrToStructure(
                                    new IntPtr(srvPtr),
                                    typeof(NativeMethods.ENUM_SERVICE_STATUS));

                            // PtrToStructure copies the name into a managed string, so it stays
                            // valid after the buffer is freed. Entry i starts at pSrvBuffer + i ×
                            // ENUM_SERVICE_STATUS.SizeOf; for i = 2 that is two structure sizes
                            // in. The stride is the structure size and not bytesNeeded / srvCount,
                            // because the buffer also holds the name strings after the array.
                            servicesList[i] = srv.pServiceName;

                            // Move to next structure in array
                            srvPtr = srvPtr + NativeMethods.ENUM_SERVICE_STATUS.SizeOf;
                        }

                        // The finally block frees the buffer after this return value is computed,
                        // which is safe because every name has already been copied.
                        return servicesList;
                    }
                    finally
                    {
                        // Free the unmanaged memory
                        Marshal.FreeHGlobal(pSrvBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the configured start type with a two-pass QueryServiceConfig. Under noThrow a
        /// failed query returns SERVICE_DISABLED, which a caller cannot tell apart from a service
        /// that really is disabled.
        /// </summary>
        public static NativeMethods.START_TYPE GetStartType(string serverName, string serviceName, bool noThrow)
        {
            using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
            {
                if (scmHandle.IsInvalid)
                {
                    throw new System.ComponentModel.Win32Exception();
                }

                using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                        NativeMethods.SERVICE_ACCESS.SERVICE_QUERY_CONFIG))
                {
                    int bytesNeeded = 0;

                    // Pass a zero-length buffer to get the required buffer size
                    if (!NativeMethods.QueryServiceConfig(srvHandle, IntPtr.Zero, 0, ref bytesNeeded))
                    {
                        // Unlike the enumeration above, this sizing call reports
                        // ERROR_INSUFFICIENT_BUFFER when it needs a larger buffer.
                        if (Marshal.GetLastWin32Error() != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                        {
                            if (noThrow) return NativeMethods.START_TYPE.SERVICE_DISABLED;
                            throw new System.ComponentModel.Win32Exception();
                        }
                    }

                    // Allocate a buffer for the QUERY_SERVICE_CONFIG structure
                    IntPtr pConfigBuffer = Marshal.AllocHGlobal(bytesNeeded);

                    try
                    {
                        if (!NativeMethods.QueryServiceConfig(srvHandle, pConfigBuffer, bytesNeeded, ref bytesNeeded))
                        {
                            if (noThrow) return NativeMethods.START_TYPE.SERVICE_DISABLED;
                            throw new System.ComponentModel.Win32Exception();
                        }

                        // Only dwStartType is used. It is a plain number, so it does not depend on
                        // the buffer after FreeHGlobal, unlike the structure's string pointers,
                        // which point into that buffer.
                        NativeMethods.QUERY_SERVICE_CONFIG qsc = (NativeMethods.QUERY_SERVICE_CONFIG)
                            Marshal.PtrToStructure(pConfigBuffer, typeof(NativeMethods.QUERY_SERVICE_CONFIG));

                        // The numeric value is cast as is, so a value with no START_TYPE member
                        // comes back as an undefined enum value and does not throw.
                        return (NativeMethods.START_TYPE)qsc.dwStartType;
                    }
                    finally
                    {
                        // Free the unmanaged memory
                        Marshal.FreeHGlobal(pConfigBuffer);
                    }
                }
            }
        }
        /// <summary>
        /// Sends a stop control and polls until the service reports STOPPED. Returns true when it
        /// is already stopped or stops in time. Returns false when the timeout runs out, which is
        /// not an error, or when an exception is swallowed under noThrow.
        /// </summary>
        public static bool StopService(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            bool success = false;
            try
            {
                // The clock starts before any handle is opened, so connecting and sending the
                // control use up part of the timeout. For example, with 5 s and 1 s spent
                // connecting, about 4 s are left for polling.
                DateTime start = DateTime.UtcNow;
                NativeMethods.SERVICE_STATUS srvStatus = new NativeMethods.SERVICE_STATUS();
                // Full access is requested on both the manager and the service, so the caller
                // needs administrative rights on serverName.
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_ALL_ACCESS))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                        NativeMethods.SERVICE_ACCESS.SERVICE_ALL_ACCESS))
                    {
                        if (srvHandle.IsInvalid)
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        if (!NativeMethods.QueryServiceStatus(srvHandle, ref srvStatus))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        // A service that is already stopped returns true at once, so no stop
                        // control is sent to it.
                        if (srvStatus.dwCurrentState == NativeMethods.SERVICE_STATE.SERVICE_STOPPED)
                        {
                            return true;
                        }

                        // ControlService also refreshes srvStatus. If it fails, for instance
                        // because the service does not accept a stop right now, the exception goes
                        // to the catch below.
                        if (!NativeMethods.ControlService(srvHandle, NativeMethods.SERVICE_CONTROL.STOP,
                            ref srvStatus))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        // With a zero timeout this loop never runs, so the method returns false
                        // right after sending the stop. Each miss sleeps 250 ms, so the last sleep
                        // can overrun the timeout by up to that much.
                        while ((DateTime.UtcNow - start) < timeout)
                        {
                            if (!NativeMethods.QueryServiceStatus(srvHandle, ref srvStatus))
                            {
                                throw new System.ComponentModel.Win32Exception();
                            }

                            if (srvStatus.dwCurrentState == NativeMethods.SERVICE_STATE.SERVICE_STOPPED)
                            {
                                success = true;
                                break;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(250);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The arguments are logged with the exception to show which call failed.
                Trace.TraceError("Exception in: StopService(\"{0}\", \"{1}\", {2}, {3})", serverName, serviceName, timeout, noThrow);
                Trace.TraceError(ex.ToString());
                // A bare throw keeps the original stack trace. Under noThrow, control falls
                // through and returns success, which is still false.
                if (!noThrow) throw;
            }

            return success;
        }
        /// <summary>
        /// Starts the service and polls for RUNNING, with the same timeout and noThrow rules as
        /// StopService. It also fails early if the service drops back to STOPPED while starting.
        /// </summary>
        public static bool StartService(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            bool success = false;
            try
            {
                DateTime start = DateTime.UtcNow;
                NativeMethods.SERVICE_STATUS srvStatus = new NativeMethods.SERVICE_STATUS();
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_ALL_ACCESS))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                        NativeMethods.SERVICE_ACCESS.SERVICE_ALL_ACCESS))
                    {
                        if (srvHandle.IsInvalid)
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        if (!NativeMethods.QueryServiceStatus(srvHandle, ref srvStatus))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        if (srvStatus.dwCurrentState == NativeMethods.SERVICE_STATE.SERVICE_RUNNING)
                        {
                            // A running service returns true without calling StartService, which
                            // would otherwise fail because the service is already running.
                            return true;
                        }

                        // No start arguments are passed: the count is zero and the argument vector
                        // is null.
                        if (!NativeMethods.StartService(srvHandle, 0, null))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        while ((DateTime.UtcNow - start) < timeout)
                        {
                            if (!NativeMethods.QueryServiceStatus(srvHandle, ref srvStatus))
                            {
                                throw new System.ComponentModel.Win32Exception();
                            }

                            if (srvStatus.dwCurrentState == NativeMethods.SERVICE_STATE.SERVICE_RUNNING)
                            {
                                success = true;
                                break;
                            }
                            else
                                if (srvStatus.dwCurrentState == NativeMethods.SERVICE_STATE.SERVICE_STOPPED)
                                {
                                    // STOPPED after a start request means the service exited
                                    // during startup. Failing here avoids waiting out the whole
                                    // timeout, and the catch below turns this into a rethrow or,
                                    // under noThrow, false.
                                    throw new InvalidOperationException("Service did not start successfully");
                                }
                                else
                                {
                                    // Pending states such as START_PENDING keep the loop going.
                                    System.Threading.Thread.Sleep(250);
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in: StartService(\"{0}\", \"{1}\", {2}, {3})", serverName, serviceName, timeout, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
            }

            return success;
        }
        /// <summary>
        /// Despite the name, this waits up to timeout for RUNNING. Pass TimeSpan.Zero to test only
        /// the current state: the first query is compared, the loop is skipped, and false is
        /// returned on a mismatch.
        /// </summary>
        public static bool IsServiceRunning(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_RUNNING, serverName, serviceName, timeout,
                noThrow);
        }
        /// <summary>
        /// START_PENDING is a passing state, so polling every 250 ms can miss it if the service
        /// reaches RUNNING between two samples.
        /// </summary>
        public static bool IsServiceStartPending(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_START_PENDING, serverName, serviceName,
                timeout, noThrow);
        }
        public static bool IsServiceStopped(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_STOPPED, serverName, serviceName, timeout,
                noThrow);
        }
        /// <summary>
        /// STOP_PENDING can likewise be missed by sampling if the service stops quickly.
        /// </summary>
        public static bool IsServiceStopPending(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_STOP_PENDING, serverName, serviceName,
                timeout, noThrow);
        }
        public static bool IsServicePaused(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_PAUSED, serverName, serviceName, timeout,
                noThrow);
        }
        public static bool IsServicePausePending(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_PAUSE_PENDING, serverName, serviceName,
                timeout, noThrow);
        }
        public static bool IsServiceContinuePending(string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            return WaitForServiceState(NativeMethods.SERVICE_STATE.SERVICE_CONTINUE_PENDING, serverName, serviceName,
                timeout, noThrow);
        }

        /// <summary>
        /// Waits until the service reports exactly the given state. It needs only connect and
        /// query-status rights. The timeout clock starts after the first query, so connecting does
        /// not count against it, unlike in StopService and StartService. Both a timeout and a
        /// swallowed error return false.
        /// </summary>
        private static bool WaitForServiceState(NativeMethods.SERVICE_STATE state, string serverName, string serviceName, TimeSpan timeout, bool noThrow)
        {
            try
            {
                NativeMethods.SERVICE_STATUS srvStatus = new NativeMethods.SERVICE_STATUS();
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                    NativeMethods.SERVICE_ACCESS.SERVICE_QUERY_STATUS))
                    {
                        if (srvHandle.IsInvalid)
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        if (!NativeMethods.QueryServiceStatus(srvHandle, ref srvStatus))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        if (srvStatus.dwCurrentState == state)
                        {
                            return true;
                        }

                        DateTime start = DateTime.UtcNow;
                        // Only an exact match ends the wait early. Waiting for RUNNING on a
                        // service that has stopped still runs the full timeout.
                        while ((DateTime.UtcNow - start) < timeout)
                        {
                            if (!NativeMethods.QueryServiceStatus(srvHandle, ref srvStatus))
                            {
                                throw new System.ComponentModel.Win32Exception();
                            }

                            if (srvStatus.dwCurrentState == state)
                            {
                                return true;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(250);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in: WaitForServiceState({0}, \"{1}\", \"{2}\", {3}, {4})", state, serverName,
                    serviceName, timeout, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
            }

            return false;
        }

        /// <summary>
        /// A service counts as installed when OpenService returns a valid handle with query-status
        /// rights. A handle that cannot be opened, for example because the name does not exist or
        /// access is denied, gives false without throwing. Only a manager that cannot be opened
        /// goes to the catch.
        /// </summary>
        public static bool IsServiceInstalled(string serverName, string serviceName, bool noThrow)
        {
            try
            {
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                        NativeMethods.SERVICE_ACCESS.SERVICE_QUERY_STATUS))
                    {
                        if (!srvHandle.IsInvalid)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in: IsServiceInstalled(\"{0}\", \"{1}\", {2})", serverName, serviceName, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
            }

            return false;
        }
        /// <summary>
        /// Besides setting the logon account, this also forces the start type to automatic. It
        /// returns false when noThrow has swallowed an error.
        /// </summary>
        public static bool ChangeServiceCredentials(string serverName, string serviceName, string accountName,
            string accountPassword, bool noThrow)
        {
            try
            {
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                       NativeMethods.SERVICE_ACCESS.SERVICE_CHANGE_CONFIG))
                    {
                        if (srvHandle.IsInvalid)
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        // Arguments follow ChangeServiceConfig's order. NOCHANGE keeps the service
                        // type and error control; null keeps the binary path, load order group,
                        // dependencies and display name; IntPtr.Zero asks for no tag. Only the
                        // start type and the logon account and password change.
                        if (!NativeMethods.ChangeServiceConfig(srvHandle, NativeMethods.SERVICE_CONTROL.NOCHANGE,
                            NativeMethods.START_TYPE.SERVICE_AUTO_START,
                            NativeMethods.SERVICE_CONTROL.NOCHANGE, null, null, IntPtr.Zero, null, accountName,
                            accountPassword, null))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The password is replaced by a fixed mask, so it never reaches the trace output.
                Trace.TraceError("Exception in: ChangeServiceCredentials(\"{0}\", \"{1}\", \"{2}\", \"*****\", {3})", serverName, serviceName,
                    accountName, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Changes only the start type. It returns false when an error was swallowed under
        /// noThrow.
        /// </summary>
        public static bool SetServiceStartType(string serverName, string serviceName, NativeMethods.START_TYPE startType,
            bool noThrow)
        {
            try
            {
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                       NativeMethods.SERVICE_ACCESS.SERVICE_CHANGE_CONFIG))
                    {
                        if (srvHandle.IsInvalid)
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        // Passing null for the account and password here leaves the logon account
                        // unchanged.
                        if (!NativeMethods.ChangeServiceConfig(srvHandle, NativeMethods.SERVICE_CONTROL.NOCHANGE,
                            startType, NativeMethods.SERVICE_CONTROL.NOCHANGE, null, null, IntPtr.Zero,
                            null, null, null, null))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in: SetServiceStartType(\"{0}\", \"{1}\", {2}, {3})", serverName, serviceName,
                    startType, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Deletes the service through a handle with full access. Windows removes the service only
        /// after it has stopped and all handles to it are closed, so a running service may stay
        /// listed after this returns true.
        /// </summary>
        public static bool DeleteService(string serverName, string serviceName, bool noThrow)
        {
            try
            {
                using (SafeServiceHandle scmHandle = NativeMethods.OpenSCManager(serverName, null,
                    NativeMethods.SCM_ACCESS.SC_MANAGER_CONNECT))
                {
                    if (scmHandle.IsInvalid)
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    using (SafeServiceHandle srvHandle = NativeMethods.OpenService(scmHandle, serviceName,
                        NativeMethods.SERVICE_ACCESS.SERVICE_ALL_ACCESS))
                    {
                        if (srvHandle.IsInvalid)
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        if (!NativeMethods.DeleteService(srvHandle))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in: DeleteService(\"{0}\", \"{1}\", {2})", serverName, serviceName, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
                return false;
            }

            return true;
        }
        /// <summary>
        /// SeServiceLogonRight is the account right "Log on as a service". It is granted through
        /// the general privilege path below.
        /// </summary>
        public static bool AddAccountLogonAsServiceRight(string fullUserName, bool noThrow)
        {
            return AddAccountPrivilege(fullUserName, "SeServiceLogonRight", noThrow);
        }

        /// <summary>
        /// Grants an LSA account right or privilege to an account on the local machine. Returns
        /// false when an error was swallowed under noThrow.
        /// </summary>
        public static bool AddAccountPrivilege(string fullUserName, string privilegeName, bool noThrow)
        {
            try
            {
                UInt32 dwAccountSid = 0;
                UInt32 dwDomainSid = 0;
                StringBuilder strDomainName = new StringBuilder();
                NativeMethods.SID_NAME_USE sidUse = 0;

                // The first lookup passes no SID buffer and an empty StringBuilder only to learn
                // the sizes. The expected failure is ERROR_INSUFFICIENT_BUFFER; any other error
                // throws.
                if (!NativeMethods.LookupAccountName(null, fullUserName, null, ref dwAccountSid, strDomainName,
                    ref dwDomainSid, ref sidUse))
                {
                    if (NativeMethods.ERROR_INSUFFICIENT_BUFFER != Marshal.GetLastWin32Error())
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    Byte[] arrAcountSid = new Byte[dwAccountSid];

                    // dwDomainSid holds the domain-name length in characters reported by the first
                    // call, so the builder is grown to fit before the second lookup.
                    strDomainName.EnsureCapacity((Int32)dwDomainSid);

                    if (!NativeMethods.LookupAccountName(null, fullUserName, arrAcountSid, ref dwAccountSid,
                        strDomainName, ref dwDomainSid, ref sidUse))
                    {
                        throw new System.ComponentModel.Win32Exception();
                    }

                    Int32 dwPolicyAccess = 0x1FFF;

                    // The object attributes are all zeroed, which is what LsaOpenPolicy expects.
                    NativeMethods.LSA_OBJECT_ATTRIBUTES objAttributes = new NativeMethods.LSA_OBJECT_ATTRIBUTES();
                    objAttributes.Length = 0;
                    objAttributes.ObjectName = IntPtr.Zero;
                    objAttributes.RootDirectory = IntPtr.Zero;
                    objAttributes.Attributes = 0;
                    objAttributes.SecurityDescriptor = IntPtr.Zero;
                    objAttributes.SecurityQualityOfService = IntPtr.Zero;

                    IntPtr lsaHandle = IntPtr.Zero;

                    try
                    {
                        // IntPtr.Zero as the system name opens the local machine's policy.
                        // LsaOpenPolicy returns an NTSTATUS, which is converted to a Win32 code,
                        // where 0 means success.
                        if (0 != NativeMethods.LsaNtStatusToWinError(NativeMethods.LsaOpenPolicy(
                            IntPtr.Zero, ref objAttributes, dwPolicyAccess, ref lsaHandle)))
                        {
                            throw new System.ComponentModel.Win32Exception();
                        }

                        NativeMethods.LSA_UNICODE_STRING[] arrPrivilege = new NativeMethods.LSA_UNICODE_STRING[1];
                        arrPrivilege[0] = new NativeMethods.LSA_UNICODE_STRING();
                        arrPrivilege[0].Buffer = privilegeName;
                        // Length is in bytes, not characters: "SeServiceLogonRight" has 19
                        // characters, so the length is 19 × 2 = 38. No terminator is counted, and
                        // MaximumLength is set equal to Length.
                        arrPrivilege[0].Length = (UInt16)(privilegeName.Length * UnicodeEncoding.CharSize);
                        arrPrivilege[0].MaximumLength = arrPrivilege[0].Length;

                        // The count of 1 matches the one-element array, and the SID bytes come
                        // from the second lookup.
                        UInt32 uReturn = NativeMethods.LsaNtStatusToWinError(NativeMethods.LsaAddAccountRights(
                            lsaHandle, arrAcountSid, arrPrivilege, 1));

                        if (0 != uReturn)
                        {
                            // The converted LSA code is passed in explicitly, so the exception
                            // message describes the LSA failure.
                            throw new System.ComponentModel.Win32Exception((int)uReturn);
                        }
                    }
                    finally
                    {
                        // The policy handle is closed only if LsaOpenPolicy set it, and the
                        // finally block runs even when adding the right throws.
                        if (IntPtr.Zero != lsaHandle)
                        {
                            NativeMethods.LsaClose(lsaHandle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception in: AddAccountPrivilege(\"{0}\", \"{1}\", {2})", fullUserName,
                    privilegeName, noThrow);
                Trace.TraceError(ex.ToString());
                if (!noThrow) throw;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Treats 0 and -1 as invalid and closes valid handles with CloseServiceHandle. The
    /// parameterless constructor lets P/Invoke create this type for handles returned by
    /// OpenSCManager and OpenService.
    /// </summary>
    internal sealed class SafeServiceHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeServiceHandle() : base(true)
        {
        }

        /// <summary>
        /// Wraps an existing raw handle. With ownsHandle false, disposing it does not close the
        /// handle.
        /// </summary>
        public SafeServiceHandle(IntPtr preexistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            base.SetHandle(preexistingHandle);
        }

        [System.Security.SecurityCritical]
        protected override bool ReleaseHandle()
        {
            // The result tells the runtime whether the release worked; false is reported through
            // the runtime's release-failure handling and is not thrown here.
            return NativeMethods.CloseServiceHandle(handle);
        }
    }

    /// <summary>
    /// Holds the fields of one Windows credential and writes them to Credential Manager through
    /// Save. It does no reading.
    /// </summary>
    public class WinCredential
    {
        /// <summary>
        /// The type of credential (with a user name, certficate, or other data)
        /// </summary>
        public CredentialType Type { get; set; }
        /// <summary>
        /// Typically, this is the machine or web service name for the credential.
        /// </summary>
        public string Target { get; set; }
        /// <summary>
        /// Password associated with the user name
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// User name associated with the credential.  Used along with Password, or individually.
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Description of what the significance is of what is in the data or password
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Specifies if and how the data is persisted after a reboot.
        /// </summary>
        public PersistanceType PersistanceType { get; set; }

        /// <summary>
        /// Creates a new instance with everything set to nothing
        /// </summary>
        public WinCredential()
        {
        }

        /// <summary>
        /// Fills in everything except Description, which stays null unless it is set afterwards.
        /// </summary>
        public WinCredential(string username, string password, string target, CredentialType credType, PersistanceType persistanceType)
        {
            Username = username;
            Password = password;
            Target = target;
            Type = credType;
            PersistanceType = persistanceType;
        }

        /// <summary>
        /// Saves the credential to the Windows Credential Manager
        /// </summary>
        public bool Save()
        {
            // GetBytes throws if Password is null. The byte count is twice the character count, so
            // "abc" gives 6 bytes, and it is used only as the blob size.
            byte[] passwordBytes = System.Text.Encoding.Unicode.GetBytes(Password);

            if (Password.Length > 512)
            {
                throw new ArgumentOutOfRangeException("The password has exceeded 512 bytes.");
            }

            NativeMethods.CREDENTIAL credential = new NativeMethods.CREDENTIAL();
            credential.TargetName = this.Target;
            credential.UserName = this.Username;
            // StringToCoTaskMemUni writes the UTF-16 text plus a terminator, while
            // CredentialBlobSize uses the GetBytes length, which has no terminator. So the stored
            // blob is exactly the password bytes.
            credential.CredentialBlob = Marshal.StringToCoTaskMemUni(this.Password);
            credential.CredentialBlobSize = passwordBytes.Length;
            credential.Comment = this.Description;
            // Both enums are cast to their numeric values for the native structure fields.
            credential.Type = (int)this.Type;
            credential.Persist = (int)this.PersistanceType;
            // With flags 0, CredWrite creates or replaces the credential for this target and type.
            // A failure shows up only as a false return, not an exception.
            return NativeMethods.CredWrite(ref credential, 0);
        }
    }
}
