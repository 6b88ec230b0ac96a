/*
 * Locates a native exception-handler DLL through a registry value, loads it, and exposes three of
 * its exports (EnableExceptionHandler, CreateDump, DisableExceptionHandler) through the
 * CCtxExceptionHandlerInterface methods. The constructor does all the binding.
 * GetExceptionHandlerDllFullPath picks the DLL, LoadLibrary maps it, and GetProcAddress resolves
 * each export in turn. Only when all three resolve are the delegate fields set and the handler
 * enabled. Any failure is traced and leaves every delegate field null, so the public wrappers are
 * usable only on an instance whose constructor reached its last step.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    public class CCtxExceptionHandlerLibrary : CCtxExceptionHandlerInterface
    {
        /// <summary>
        /// These three fields are set together in the constructor: either all of them are bound or
        /// none are.
        /// </summary>
        private EnableExceptionHandlerDelegate fnEnableExceptionHandlerDelegate;
        private CreateDumpDelegate fnCreateDumpDelegate;
        private DisableExceptionHandlerDelegate fnDisableExceptionHandlerDelegate;

        /// <summary>
        /// SetLastError = true is what lets Marshal.GetLastWin32Error report the failing code after
        /// these calls.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        public CCtxExceptionHandlerLibrary()
        {
            int lastError = 0;
            IntPtr dllHandle = IntPtr.Zero;

            // A null result means no usable DLL was found; the constructor then returns with
            // nothing loaded and nothing traced.
            FileInfo ctxExceptionHandlerInfo = GetExceptionHandlerDllFullPath();
            if (ctxExceptionHandlerInfo != null)
            {
                dllHandle = LoadLibrary(ctxExceptionHandlerInfo.FullName);
                if (dllHandle == IntPtr.Zero)
                {
                    lastError = Marshal.GetLastWin32Error();
                    GfxStatusIndicatorTracer.Cdf.TraceErr("CCtxExceptionHandlerLibrary::CCtxExceptionHandlerLibraryLoadLibrary failed with last error: {0}", lastError);
                }
                else
                {
                    // Exports are resolved one at a time and the first missing name stops the
                    // chain, so a DLL lacking any one of the three is not used at all.
                    IntPtr funcPtrEnableExceptionHandler = GetProcAddress(dllHandle, "EnableExceptionHandler");
                    if (funcPtrEnableExceptionHandler == IntPtr.Zero)
                    {
                        lastError = Marshal.GetLastWin32Error();
                        GfxStatusIndicatorTracer.Cdf.TraceErr("CCtxExceptionHandlerLibrary::GetProcAddress failed with last error: {0}", lastError);
                    }
                    else
                    {
                        IntPtr funcPtrCreateDump = GetProcAddress(dllHandle, "CreateDump");
                        if (funcPtrCreateDump == IntPtr.Zero)
                        {
                            lastError = Marshal.GetLastWin32Error();
                            GfxStatusIndicatorTracer.Cdf.TraceErr("CCtxExceptionHandlerLibrary::GetProcAddress failed with last error: {0}", lastError);
                        }
                        else
                        {
                            IntPtr funcPtrDisableExceptionHandler = GetProcAddress(dllHandle, "DisableExceptionHandler");
                            if (funcPtrDisableExceptionHandler == IntPtr.Zero)
                            {
                                lastError = Marshal.GetLastWin32Error();
                                GfxStatusIndicatorTracer.Cdf.TraceErr("CCtxExceptionHandlerLibrary::GetProcAddress failed with last error: {0}", lastError);
                            }
                            else
                            {
                                fnEnableExceptionHandlerDelegate = (EnableExceptionHandlerDelegate)Marshal.GetDelegateForFunctionPointer(
                                        funcPtrEnableExceptionHandler,
                                        typeof(EnableExceptionHandlerDelegate));
                                // get a delegate to create dump
                                fnCreateDumpDelegate = (CreateDumpDelegate)Marshal.GetDelegateForFunctionPointer(
                                        funcPtrCreateDump,
                                        typeof(CreateDumpDelegate));
                                fnDisableExceptionHandlerDelegate = (DisableExceptionHandlerDelegate)Marshal.GetDelegateForFunctionPointer(
                                        funcPtrDisableExceptionHandler,
                                        typeof(DisableExceptionHandlerDelegate));

                                // Turns the handler on at construction, with first-chance
                                // exceptions included, once every delegate is bound.
                                EnableExceptionHandler(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls straight into the native export and relies on the constructor having bound the
        /// delegate.
        /// </summary>
        public bool EnableExceptionHandler(bool enableFirstChanceException)
        {
            return fnEnableExceptionHandlerDelegate(enableFirstChanceException);
        }

        public bool CreateDump(bool createInProcess)
        {
            return fnCreateDumpDelegate(createInProcess);
        }

        public void DisableExceptionHandler()
        {
            fnDisableExceptionHandlerDelegate();
        }

        /// <summary>
        /// Returns null unless two files exist: the one named by the FilePath value under the HKLM
        /// key, and the bitness-matched DLL in that same folder. For example, a registered file in
        /// folder D inside a 64-bit process yields D\CCtxExceptionHandler64.dll, or null if that
        /// DLL is absent.
        /// </summary>
        public static FileInfo GetExceptionHandlerDllFullPath()
        {
            FileInfo ctxExceptionHandlerInfo = null;
            string pathValue = null;

            // Registry.GetValue gives null when the key is missing, and the null default when the
            // value is missing.
            object objectValue = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Obrotro\CtxExceptionHandler", "FilePath", null);
            if (objectValue != null)
            {
                // A value of a non-string registry type becomes null here and is treated like a
                // missing one.
                pathValue = objectValue as string;
                if(pathValue != null)
                {
                    try
                    { 
                        // FileInfo throws on a malformed path; the empty catch below turns that
                        // into the null result at the end.
                        FileInfo exceptionHandlerInfo = new FileInfo(pathValue);
                        if (exceptionHandlerInfo.Exists)
                        {
                            // The registered file only locates the folder; the DLL picked is the
                            // one that matches the process bitness.
                            ctxExceptionHandlerInfo = new FileInfo(Path.Combine(exceptionHandlerInfo.Directory.FullName, Environment.Is64BitProcess ? "CCtxExceptionHandler64.dll" : "CCtxExceptionHandler.dll"));
                            if (ctxExceptionHandlerInfo.Exists)
                                return ctxExceptionHandlerInfo;
                        }
                    }
                    catch  // If the registered path has any condition which leads to exception. i.e. Invalid paths etc. 
                    {
                    }
                }
            }

            return null;
        }
    }
}
