using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using CdfModules = GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Starts a program in the signed-in user's session using a copy of the token of that user's
    /// explorer process in Program.sessionID.
    /// </summary>
    public class LaunchProcessAsCurrentUser
    {
        // Win32 Constants
        const short SW_SHOW = 5;
        const uint TOKEN_QUERY = 0x0008;
        const uint TOKEN_DUPLICATE = 0x0002;
        const uint TOKEN_ASSIGN_PRIMARY = 0x0001;
        const int STARTF_USESHOWWINDOW = 0x00000001;
        const int STARTF_FORCEONFEEDBACK = 0x00000040;
        const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        #region -- Win32 API Imports --
        // Win32 API Imports
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CreateProcessAsUser(
            IntPtr hToken,
            string lpApplicationName,
            string lpCommandLine,
            ref SECURITY_ATTRIBUTES lpProcessAttributes,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            bool bInheritHandles,
            uint dwCreationFlags,
            IntPtr lpEnvironment,
            string lpCurrentDirectory,
            ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(
            IntPtr hExistingToken,
            uint dwDesiredAccess,
            ref SECURITY_ATTRIBUTES lpThreadAttributes,
            int ImpersonationLevel,
            int dwTokenType,
            ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(
            IntPtr ProcessHandle,
            uint DesiredAccess,
            ref IntPtr TokenHandle);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool CreateEnvironmentBlock(ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hObject);

        #endregion

        private static bool LaunchProcessAsUser(string appPath, IntPtr token, IntPtr envBlock)
        {
            // CREATE_UNICODE_ENVIRONMENT is passed because CreateEnvironmentBlock produces a
            // Unicode block.
            bool result = false;

            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            SECURITY_ATTRIBUTES saProcess = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES saThread = new SECURITY_ATTRIBUTES();
            // These APIs read nLength and cb to know the structure size, so each must hold its
            // marshalled size.
            saProcess.nLength = (uint)Marshal.SizeOf(saProcess);
            saThread.nLength = (uint)Marshal.SizeOf(saThread);

            STARTUPINFO si = new STARTUPINFO();
            si.cb = (uint)Marshal.SizeOf(si);

            // Indicates the wShowWindow member is used, and additionally 
            // the user has notified the system that the process is being launched 
            // by setting the STARTF_FORCEONFEEDBACK flag. If the cursor is changed during this launch, 
            // the cursor feedback returns to normal after 5 seconds or when a GUI thread calls GetMessage
            si.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;

            // Specifies the window status of the main window for the new process.
            // This member can be any of the values specified in the nCmdShow parameter for the ShowWindow function, except for SW_SHOWDEFAULT.
            si.wShowWindow = SW_SHOW;

            // It is worth noting that CreateProcessAsUser call does not wait for the shell32 (Program Manager) to be launched. 
            // If you get a dialog that says something like "Your desktop is being configured." during testing this is due to 
            // not delaying your startup of your first app to let setup of the Program Manager complete during 
            // a new loging session (such as just after reboot).
            result = CreateProcessAsUser(
                token,      // Token obtained from WTSQueryUserToken or DuplicateTokenEx
                appPath,    // Location of the file
                null,
                ref saProcess,
                ref saThread,
                false,      // Inherit handles
                CREATE_UNICODE_ENVIRONMENT,
                envBlock,
                null,       // Defaults the current directory to that of the current process
                ref si,
                out pi);

            if (!result)
            {
                int error = Marshal.GetLastWin32Error();
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("LaunchProcessAsUser::Error: {0}", error);
            }
            return result;
        }

        /// <summary>
        /// Returns a duplicated primary token, or IntPtr.Zero on any failure. The caller must close
        /// the handle.
        /// </summary>
        private static IntPtr GetPrimaryToken(int processId)
        {
            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            bool retVal = false;
            Process p = null;

            try
            {
                p = Process.GetProcessById(processId);
            }
            catch (System.ArgumentException e)
            {
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("GfxStatusIndicatorForm::CurrentUserPath Exception - {0}", e.Message);
            }

            if (p != null)
            {
                // TOKEN_DUPLICATE is the only right DuplicateTokenEx needs on the source token.
                retVal = OpenProcessToken(p.Handle, TOKEN_DUPLICATE, ref token);

                if (retVal == true)
                {
                    SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                    sa.nLength = (uint)Marshal.SizeOf(sa);

                    // SecurityIdentification = 1, TokenPrimary = 1
                    retVal = DuplicateTokenEx(token, TOKEN_QUERY | TOKEN_DUPLICATE | TOKEN_ASSIGN_PRIMARY, ref sa, 1, 1, ref primaryToken);

                    // Close original token handle
                    CloseHandle(token);

                    // primaryToken stays IntPtr.Zero on failure, which Launch treats as no token.
                    if (retVal == false)
                    {
                        CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("DuplicateTokenEx::Error: {0}", Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("OpenProcessToken::Error: {0}", Marshal.GetLastWin32Error());
                }
            }
            else
                return IntPtr.Zero;

            return primaryToken;
        }

        /// <summary>
        /// bInherit false builds the block from the user's profile alone, not from this process's
        /// variables. Returns IntPtr.Zero on failure; then the child gets this process's
        /// environment.
        /// </summary>
        private static IntPtr GetEnvironmentBlock(IntPtr token)
        {
            IntPtr envBlock = IntPtr.Zero;
            bool retVal = CreateEnvironmentBlock(ref envBlock, token, false);

            if (retVal == false)
            {
                // Environment Block, things like common paths to My Documents etc.
                // Will not be created if "false"
                // It should not adversley affect CreateProcessAsUser.
                CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("CreateEnvironmentBlock::Error: {0}", Marshal.GetLastWin32Error());
            }

            return envBlock;
        }

        /// <summary>
        /// Returns false if the user has no explorer process in this session, the token cannot be
        /// duplicated, or CreateProcessAsUser fails.
        /// </summary>
        public static bool Launch(string appPath)
        {
            bool result = false;
            string processName = null;
            int processId = -1;
            string userSid = SessionHelper.GetUserSid();
            string userName = null;

            if (!(string.IsNullOrEmpty(userSid)))
            {
                userName = new System.Security.Principal.SecurityIdentifier(userSid).Translate(typeof(System.Security.Principal.NTAccount)).ToString();
            }

            // Explorer processes from every session are listed; the loop keeps only those in
            // Program.sessionID.
            Process[] processes = Process.GetProcessesByName("explorer");
            IntPtr procToken = IntPtr.Zero;

            if (!(string.IsNullOrEmpty(userName)))
            {
                foreach (Process pro in processes)
                {
                    try
                    {
                        if (pro.SessionId == Program.sessionID)
                        {
                            // TOKEN_QUERY is enough to read the token owner's name.
                            OpenProcessToken(pro.Handle, TOKEN_QUERY, ref procToken);
                            System.Security.Principal.WindowsIdentity wi = new System.Security.Principal.WindowsIdentity(procToken);
                            processName = wi.Name;
                            wi.Dispose();
                        }
                    }
                    catch
                    {
                        CdfModules.GfxStatusIndicatorTracer.Cdf.TraceErr("OpenProcessToken::Error: {0}", Marshal.GetLastWin32Error());
                    }
                    finally
                    {
                        // The handle is closed and reset on every pass, so each explorer process
                        // starts from a zero handle.
                        if (procToken != IntPtr.Zero) 
                        { 
                            CloseHandle(procToken);
                            procToken = IntPtr.Zero;
                        }
                    }

                    if (!(string.IsNullOrEmpty(processName)))
                    {
                        if (userName.Equals(processName))
                        {
                            processId = pro.Id;
                            break;
                        }
                    }
                }
            }

            // processId starts at -1 and stays there when no explorer process matches the user.
            if (processId > 1)
            {
                IntPtr token = GetPrimaryToken(processId);

                if (token != IntPtr.Zero)
                {
                    IntPtr envBlock = GetEnvironmentBlock(token);
                    result = LaunchProcessAsUser(appPath, token, envBlock);

                    // Both are released once CreateProcessAsUser has returned; the new process
                    // keeps its own copies.
                    if (envBlock != IntPtr.Zero)
                    {
                        DestroyEnvironmentBlock(envBlock);
                    }

                    CloseHandle(token);
                }
            }

            return result;
        }
    }
}
