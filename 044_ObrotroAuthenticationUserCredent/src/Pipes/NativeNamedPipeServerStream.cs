/*
 * Wraps a duplex byte-mode server pipe whose access rules come from an SDDL string, and exposes it
 * as a Stream and an IPipeInstance. On Windows the constructor builds the native handle through
 * CreatePipe and hands it to NamedPipeServerStream; elsewhere the managed constructor is used and
 * the SDDL is ignored. Once WaitForConnection returns, RunAsClient identifies the client process
 * and runs a callback under the client's identity. The Stream members pass reads and writes
 * straight to the wrapped pipe.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Obrotro.Authentication.UserCredentialServices.Pipes
{
    /// <summary>
    /// A server pipe instance made with CreateNamedPipe from an SDDL string, since the managed
    /// pipe security cannot hold every ACE the SDDL may name (app packages, integrity label).
    /// Outside Windows there are no pipe ACLs, and the pipe is made without them.
    /// </summary>
    public class NativeNamedPipeServerStream : Stream, IPipeInstance
    {
        /// <summary>
        /// Used for both the inbound and the outbound buffer size given to CreateNamedPipe, in
        /// bytes.
        /// </summary>
        private const int BufferSize = 4096;

        private readonly NamedPipeServerStream _pipe;

        public NativeNamedPipeServerStream(string pipeName, int maxNumberOfServerInstances, string sddl)
        {
            // On Windows the handle is wrapped as not asynchronous and not yet connected, so
            // WaitForConnection must be called before any read or write.
            _pipe = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? new NamedPipeServerStream(PipeDirection.InOut, false, false, CreatePipe(pipeName, maxNumberOfServerInstances, sddl))
                : new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumberOfServerInstances);
        }

        public void WaitForConnection()
        {
            _pipe.WaitForConnection();
        }

        /// <summary>
        /// Runs the callback with the client's process id and name while impersonating the client.
        /// </summary>
        public void RunAsClient(Action<int, string> callback)
        {
            // The client process id is read before impersonation starts, so this query and the
            // process lookup run with the server's own rights.
            if (!NativeMethods.GetNamedPipeClientProcessId(_pipe.SafePipeHandle, out var processId))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            string processName;
            // GetProcessById throws when no process with that id is running, for example when the
            // client has already exited; the uint id is cast to int here and in the callback.
            using (var process = Process.GetProcessById((int)processId))
            {
                processName = process.ProcessName;
            }

            // Only the callback runs impersonated; the id and name passed to it were captured
            // before impersonation began.
            _pipe.RunAsClient(() => callback((int)processId, processName));
        }

        public override bool CanRead => _pipe.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _pipe.CanWrite;
        /// <summary>
        /// A pipe has no length or position, so these members, Seek and SetLength all throw
        /// NotSupportedException.
        /// </summary>
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush() => _pipe.Flush();
        public override int Read(byte[] buffer, int offset, int count) => _pipe.Read(buffer, offset, count);
        public override int ReadByte() => _pipe.ReadByte();
        public override void Write(byte[] buffer, int offset, int count) => _pipe.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _pipe.Dispose();
            }
            base.Dispose(disposing);
        }

        private static SafePipeHandle CreatePipe(string pipeName, int maxNumberOfServerInstances, string sddl)
        {
            // The system allocates the descriptor returned here, and it must be released with
            // LocalFree; the finally block does that on every path, including a failed
            // CreateNamedPipe.
            if (!NativeMethods.ConvertStringSecurityDescriptorToSecurityDescriptor(sddl, NativeMethods.SDDL_REVISION_1, out var descriptor, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // nLength must hold the struct size for the call to accept it, and the handle is
                // not inherited by child processes.
                var attributes = new NativeMethods.SECURITY_ATTRIBUTES
                {
                    nLength = Marshal.SizeOf(typeof(NativeMethods.SECURITY_ATTRIBUTES)),
                    lpSecurityDescriptor = descriptor,
                    bInheritHandle = false
                };
                // The name is placed in the local pipe namespace, and the byte type, byte read
                // mode and blocking wait flags are ORed into one mode value.
                var handle = NativeMethods.CreateNamedPipe(@"\\.\pipe\" + pipeName, NativeMethods.PIPE_ACCESS_DUPLEX,
                    NativeMethods.PIPE_TYPE_BYTE | NativeMethods.PIPE_READMODE_BYTE | NativeMethods.PIPE_WAIT,
                    maxNumberOfServerInstances, BufferSize, BufferSize, 0, ref attributes);
                // CreateNamedPipe reports failure with an invalid handle rather than an exception,
                // so the last error is read at once, before another call can overwrite it.
                if (handle.IsInvalid)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return handle;
            }
            finally
            {
                // The descriptor is needed only during CreateNamedPipe, so it is freed as soon as
                // that call returns, whether it succeeded or not.
                NativeMethods.LocalFree(descriptor);
            }
        }

        private static class NativeMethods
        {
            public const int SDDL_REVISION_1 = 1;
            public const int PIPE_ACCESS_DUPLEX = 3;
            public const int PIPE_TYPE_BYTE = 0;
            public const int PIPE_READMODE_BYTE = 0;
            public const int PIPE_WAIT = 0;

            [StructLayout(LayoutKind.Sequential)]
            public struct SECURITY_ATTRIBUTES
            {
                public int nLength;
                public IntPtr lpSecurityDescriptor;
                public bool bInheritHandle;
            }

            /// <summary>
            /// SetLastError makes Marshal.GetLastWin32Error meaningful after these calls, and
            /// CharSet.Unicode selects the wide-character entry points.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern SafePipeHandle CreateNamedPipe(string name, int openMode, int pipeMode, int maxInstances,
                int outBufferSize, int inBufferSize, int defaultTimeout, ref SECURITY_ATTRIBUTES securityAttributes);

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out uint clientProcessId);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(string stringSecurityDescriptor,
                int stringSdRevision, out IntPtr securityDescriptor, IntPtr securityDescriptorSize);

            [DllImport("kernel32.dll")]
            public static extern IntPtr LocalFree(IntPtr memory);
        }
    }
}
