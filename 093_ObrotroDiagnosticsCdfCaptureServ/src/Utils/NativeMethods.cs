/*
 * Declares the Win32 entry points and data layouts for the service control manager, the local
 * security policy and the credential store, with no logic of its own. The service calls take and
 * return SafeServiceHandle, so a handle from OpenSCManager can be passed straight to OpenService,
 * and the handle OpenService returns to the query, control, change and delete calls. The LSA calls
 * instead pass raw IntPtr policy handles and return NTSTATUS codes. Enum values and struct field
 * orders mirror the native definitions, so changing either breaks marshalling.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>
    /// Service control manager, LSA and credential manager calls used by ServiceControlManager.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// These are failure codes for calls that fill a caller's buffer. When the buffer is too
        /// small, the call reports the size it needs, so a second call with a buffer of that size
        /// can succeed.
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// The values are flags, so rights combine with |. SC_MANAGER_ALL_ACCESS already contains
        /// the SC_MANAGER_CONNECT bit (0xF003F &amp; 0x1 = 1).
        /// </summary>
        [Flags]
        public enum SCM_ACCESS : uint
        {
            SC_MANAGER_CONNECT = 0x0001,
            SC_MANAGER_ALL_ACCESS = 0xF003F,
        }

        /// <summary>
        /// These are the rights asked for in OpenService. For example, SERVICE_QUERY_CONFIG |
        /// SERVICE_CHANGE_CONFIG is 0x3, and SERVICE_ALL_ACCESS (0xF01FF) contains all four bits
        /// named here.
        /// </summary>
        [Flags]
        public enum SERVICE_ACCESS : uint
        {
            SERVICE_QUERY_CONFIG = 0x0001,
            SERVICE_CHANGE_CONFIG = 0x0002,
            SERVICE_QUERY_STATUS = 0x0004,
            SERVICE_ENUMERATE_DEPENDENTS = 0x0008,
            SERVICE_ALL_ACCESS = 0xF01FF,
        }

        /// <summary>
        /// State filter for EnumDependentServices; SERVICE_STATE_ALL is ACTIVE | INACTIVE (1 | 2 =
        /// 3).
        /// </summary>
        public enum SERVICE_STATES : uint
        {
            SERVICE_ACTIVE = 0x1,
            SERVICE_INACTIVE = 0x2,
            SERVICE_STATE_ALL = 0x3,
        }

        public enum SERVICE_STATE : uint
        {
            SERVICE_STOPPED = 1,
            SERVICE_START_PENDING = 2,
            SERVICE_STOP_PENDING = 3,
            SERVICE_RUNNING = 4,
            SERVICE_CONTINUE_PENDING = 5,
            SERVICE_PAUSE_PENDING = 6,
            SERVICE_PAUSED = 7,
        }

        /// <summary>Control codes; NOCHANGE is SERVICE_NO_CHANGE for ChangeServiceConfig.</summary>
        public enum SERVICE_CONTROL : uint
        {
            STOP = 0x1,
            NOCHANGE = 0xFFFFFFFF,
        }

        public enum START_TYPE : uint
        {
            SERVICE_BOOT_START = 0,
            SERVICE_SYSTEM_START = 1,
            SERVICE_AUTO_START = 2,
            SERVICE_DEMAND_START = 3,
            SERVICE_DISABLED = 4,
        }

        /// <summary>
        /// Only SidTypeUser is named here. LookupAccountName can write any other SID type into this
        /// field, which then holds an unnamed value.
        /// </summary>
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
        }

        /// <summary>
        /// Seven 32-bit fields, 28 bytes in all. QueryServiceStatus and ControlService fill it in
        /// place through ref, and each ENUM_SERVICE_STATUS embeds one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public SERVICE_STATE dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ENUM_SERVICE_STATUS
        {
            /// <summary>
            /// Stride of the entries EnumDependentServices writes back to back: entry i starts at
            /// buffer + i * SizeOf. With two string pointers plus the 28-byte SERVICE_STATUS, it is
            /// 36 bytes in a 32-bit process and 48 in a 64-bit one (44, padded to pointer
            /// alignment).
            /// </summary>
            public static readonly int SizeOf = Marshal.SizeOf(typeof(ENUM_SERVICE_STATUS));

            public string pServiceName;
            public string pDisplayName;
            public SERVICE_STATUS ServiceStatus;
        }

        /// <summary>
        /// Read out of the buffer that QueryServiceConfig fills. The string fields are pointers
        /// into that same buffer, so it must stay allocated until the struct has been marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct QUERY_SERVICE_CONFIG
        {
            public uint dwServiceType;
            public uint dwStartType;
            public uint dwErrorControl;
            public string lpBinaryPathName;
            public string lpLoadOrderGroup;
            public uint dwTagId;
            public string lpDependencies;
            public string lpServiceStartName;
            public string lpDisplayName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Length and MaximumLength count bytes, not characters: a five-character right name gives
        /// Length 10.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Buffer;
        }

        /// <summary>
        /// Argument of CredWrite. CredentialBlob points to CredentialBlobSize bytes of unmanaged
        /// memory; Type takes a CredentialType value and Persist a PersistanceType value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        /// <summary>
        /// On failure the returned handle is invalid, and the reason is read with
        /// Marshal.GetLastWin32Error, which SetLastError = true keeps intact.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeServiceHandle OpenSCManager(string machineName, string databaseName, SCM_ACCESS desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeServiceHandle OpenService(SafeServiceHandle scManager, string serviceName, SERVICE_ACCESS desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Returns false with ERROR_MORE_DATA when bufSize is too small, leaving the size needed in
        /// bytesNeeded. servicesReturned gives how many ENUM_SERVICE_STATUS entries the buffer
        /// holds.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDependentServices(SafeServiceHandle service, SERVICE_STATES serviceState, IntPtr services,
            int bufSize, ref int bytesNeeded, ref int servicesReturned);

        /// <summary>
        /// Fails with ERROR_INSUFFICIENT_BUFFER when bufSize is too small; bytesNeeded then gives
        /// the size to allocate.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryServiceConfig(SafeServiceHandle service, IntPtr serviceConfig, int bufSize, ref int bytesNeeded);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool QueryServiceStatus(SafeServiceHandle service, ref SERVICE_STATUS serviceStatus);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ControlService(SafeServiceHandle service, SERVICE_CONTROL control, ref SERVICE_STATUS serviceStatus);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool StartService(SafeServiceHandle service, int numServiceArgs, string[] serviceArgs);

        /// <summary>
        /// serviceType and errorControl are typed SERVICE_CONTROL so that NOCHANGE can be passed
        /// for them; null strings likewise leave those settings as they are.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig(SafeServiceHandle service, SERVICE_CONTROL serviceType, START_TYPE startType,
            SERVICE_CONTROL errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies,
            string serviceStartName, string password, string displayName);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteService(SafeServiceHandle service);

        /// <summary>
        /// cbSid counts bytes and cchReferencedDomainName counts characters. Both are in/out, so a
        /// call with too small a buffer fails with ERROR_INSUFFICIENT_BUFFER and reports the sizes
        /// needed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LookupAccountName(string systemName, string accountName, byte[] sid, ref uint cbSid,
            StringBuilder referencedDomainName, ref uint cchReferencedDomainName, ref SID_NAME_USE use);

        /// <summary>
        /// The LSA calls return an NTSTATUS, 0 on success; LsaNtStatusToWinError turns a nonzero
        /// one into a Win32 error code.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, int desiredAccess, ref IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights, int countOfRights);

        [DllImport("advapi32.dll")]
        public static extern uint LsaClose(IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        public static extern uint LsaNtStatusToWinError(uint status);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CredWrite(ref CREDENTIAL credential, uint flags);
    }

    /// <summary>CRED_TYPE_* values.</summary>
    public enum CredentialType
    {
        Generic = 1,
        DomainPassword = 2,
        DomainCertificate = 3,
        DomainVisiblePassword = 4,
    }

    /// <summary>CRED_PERSIST_* values.</summary>
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3,
    }
}
