/*
 * Tests HRESULT values for failure by their high bit and raises WmiProviderException carrying the
 * code; ThrowIfFailed throws only on failure, ThrowError unconditionally.
 */
namespace Obrotro.Dmc.Vda.Wmi
{
    static class ComHelper
    {
        internal static bool IsFailed(int hr)
        {
            if ((hr & 0x80000000) == 0x80000000)
                return true;

            return false;

        }

        internal static void ThrowError(int hr)
        {
            throw new WmiProviderException(hr);
        }

        internal static void ThrowIfFailed(int hr)
        {
            if (IsFailed(hr))
                throw new WmiProviderException(hr);
        }
    }
}
