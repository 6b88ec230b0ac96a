using System.Runtime.InteropServices;
using Obrotro.Dmc.Vda.Wmi.Provider;

namespace Obrotro.Dmc.Vda.Plugin
{
    // WMI decoupled provider registrar (wbemprov.h), declared by hand from Microsoft's public WMI
    // documentation.

    [ComImport, Guid("1005CBCF-E64F-4646-BCD3-3A089D8A84B4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IWbemDecoupledRegistrar
    {
        [PreserveSig]
        int Register([In] int a_Flags, [In] IWbemContext a_Context, [In, MarshalAs(UnmanagedType.LPWStr)] string a_User,
            [In, MarshalAs(UnmanagedType.LPWStr)] string a_Locale, [In, MarshalAs(UnmanagedType.LPWStr)] string a_Scope,
            [In, MarshalAs(UnmanagedType.LPWStr)] string a_Registration, [In, MarshalAs(UnmanagedType.IUnknown)] object a_Unknown);

        [PreserveSig]
        int UnRegister();
    }

    [ComImport, Guid("4CFC7932-0F9D-4BEF-9C32-8EA2A6B56FCB")]
    internal class WbemDecoupledRegistrar
    {
    }
}
