/*
 * Small HRESULT helpers for the provider. A code counts as failed when it is negative, that is,
 * when its severity bit is set, and the throwing helpers raise a COMException with an empty
 * message whose ErrorCode is the given HRESULT. GetExceptionForHR returns the runtime's mapped
 * exception without throwing it.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    static class COMHelp
    {
        public static bool FAILED(int hresult)
        {
            return hresult < 0;
        }

        public static Exception GetExceptionForHR(int hresult)
        {
            return Marshal.GetExceptionForHR(hresult);
        }

        public static bool SUCCEEDED(int hresult)
        {
            return !FAILED(hresult);
        }

        public static void Throw(int hresult)
        {
            throw new COMException(string.Empty, hresult);
        }

        public static void Throw(int hresult, string description)
        {
            throw new COMException(string.Empty, hresult);
        }

        public static void ThrowIfFAILED(int hresult)
        {
            if (FAILED(hresult))
                throw new COMException(string.Empty, hresult);
        }

        public static void ThrowIfFAILED(int hresult, string description)
        {
            if (FAILED(hresult))
                throw new COMException(string.Empty, hresult);
        }
    }
}
