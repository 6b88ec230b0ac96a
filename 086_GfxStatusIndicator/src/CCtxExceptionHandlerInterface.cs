/*
 * Declares the stdcall signatures of three native crash-dump exports, and a managed interface
 * exposing the same operations: enable the handler, create a dump and disable the handler.
 */
using System.Runtime.InteropServices;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Exports of the native crash-dump DLL that CCtxExceptionHandlerLibrary loads.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool EnableExceptionHandlerDelegate(bool enableFirstChanceException);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool CreateDumpDelegate(bool createInProcess);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void DisableExceptionHandlerDelegate();

    /// <summary>
    /// Its members mirror the delegates above one to one.
    /// </summary>
    public interface CCtxExceptionHandlerInterface
    {
        bool EnableExceptionHandler(bool enableFirstChanceException);

        bool CreateDump(bool createInProcess);

        void DisableExceptionHandler();
    }
}
