using System;
using System.Runtime.InteropServices;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    // WMI COM interfaces (wbemcli.h / wbemprov.h), declared by hand from Microsoft's public WMI
    // documentation. Methods are listed in vtable order up to the last one the provider calls, so
    // the slots in between are declared too; interfaces the provider only passes on have no methods.

    /// <summary>CIM property types; only the values the provider uses.</summary>
    public enum CIMTYPE
    {
        EMPTY = 0,
        OBJECT = 13,
        ILLEGAL = 0xfff
    }

    [ComImport, Guid("44ACA674-E8FC-11D0-A07C-00C04FB68820"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemContext
    {
    }

    [ComImport, Guid("027947E1-D731-11CE-A357-000000000001"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumWbemClassObject
    {
    }

    [ComImport, Guid("DC12A680-737F-11CF-884D-00AA004B2E24"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemQualifierSet
    {
        [PreserveSig]
        int Get([In, MarshalAs(UnmanagedType.LPWStr)] string wszName, [In] int lFlags, [In, Out] ref object pVal, [In, Out] ref int plFlavor);
    }

    [ComImport, Guid("DC12A681-737F-11CF-884D-00AA004B2E24"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemClassObject
    {
        [PreserveSig]
        int GetQualifierSet([Out] out IWbemQualifierSet ppQualSet);

        [PreserveSig]
        int Get([In, MarshalAs(UnmanagedType.LPWStr)] string wszName, [In] int lFlags, [In, Out] ref object pVal, [In, Out] ref CIMTYPE pType, [In, Out] ref int plFlavor);

        [PreserveSig]
        int Put([In, MarshalAs(UnmanagedType.LPWStr)] string wszName, [In] int lFlags, [In] ref object pVal, [In] int Type);

        [PreserveSig]
        int Delete([In, MarshalAs(UnmanagedType.LPWStr)] string wszName);

        [PreserveSig]
        int GetNames([In, MarshalAs(UnmanagedType.LPWStr)] string wszQualifierName, [In] int lFlags, [In] ref object pQualifierVal,
            [Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] pNames);

        [PreserveSig]
        int BeginEnumeration([In] int lEnumFlags);

        [PreserveSig]
        int Next([In] int lFlags, [Out, MarshalAs(UnmanagedType.BStr)] out string strName, [Out] out object pVal, [In, Out] ref CIMTYPE pType, [In, Out] ref int plFlavor);

        [PreserveSig]
        int EndEnumeration();

        [PreserveSig]
        int GetPropertyQualifierSet([In, MarshalAs(UnmanagedType.LPWStr)] string wszProperty, [Out] out IWbemQualifierSet ppQualSet);

        [PreserveSig]
        int Clone([Out] out IWbemClassObject ppCopy);

        [PreserveSig]
        int GetObjectText([In] int lFlags, [Out, MarshalAs(UnmanagedType.BStr)] out string pstrObjectText);

        [PreserveSig]
        int SpawnDerivedClass([In] int lFlags, [Out] out IWbemClassObject ppNewClass);

        [PreserveSig]
        int SpawnInstance([In] int lFlags, [Out] out IWbemClassObject ppNewInstance);

        [PreserveSig]
        int CompareTo([In] int lFlags, [In] IWbemClassObject pCompareTo);

        [PreserveSig]
        int GetPropertyOrigin([In, MarshalAs(UnmanagedType.LPWStr)] string wszName, [Out, MarshalAs(UnmanagedType.BStr)] out string pstrClassName);

        [PreserveSig]
        int InheritsFrom([In, MarshalAs(UnmanagedType.LPWStr)] string strAncestor);

        [PreserveSig]
        int GetMethod([In, MarshalAs(UnmanagedType.LPWStr)] string wszName, [In] int lFlags, [Out] out IWbemClassObject ppInSignature, [Out] out IWbemClassObject ppOutSignature);
    }

    [ComImport, Guid("7C857801-7381-11CF-884D-00AA004B2E24"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemObjectSink
    {
        [PreserveSig]
        int Indicate([In] int lObjectCount, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IWbemClassObject[] apObjArray);

        [PreserveSig]
        int SetStatus([In] int lFlags, [In] int hResult, [In, MarshalAs(UnmanagedType.BStr)] string strParam, [In] IWbemClassObject pObjParam);
    }

    [ComImport, Guid("9556DC99-828C-11CF-A37E-00AA003240C7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemServices
    {
        [PreserveSig]
        int OpenNamespace([In, MarshalAs(UnmanagedType.BStr)] string strNamespace, [In] int lFlags, [In] IWbemContext pCtx, [In, Out] ref IWbemServices ppWorkingNamespace, [In] IntPtr ppCallResult);

        [PreserveSig]
        int CancelAsyncCall([In] IWbemObjectSink pSink);

        [PreserveSig]
        int QueryObjectSink([In] int lFlags, [Out] out IWbemObjectSink ppResponseHandler);

        [PreserveSig]
        int GetObject([In, MarshalAs(UnmanagedType.BStr)] string strObjectPath, [In] int lFlags, [In] IWbemContext pCtx, [In, Out] ref IWbemClassObject ppObject, [In] IntPtr ppCallResult);

        [PreserveSig]
        int GetObjectAsync([In, MarshalAs(UnmanagedType.BStr)] string strObjectPath, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int PutClass([In] IWbemClassObject pObject, [In] int lFlags, [In] IWbemContext pCtx, [In] IntPtr ppCallResult);

        [PreserveSig]
        int PutClassAsync([In] IWbemClassObject pObject, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int DeleteClass([In, MarshalAs(UnmanagedType.BStr)] string strClass, [In] int lFlags, [In] IWbemContext pCtx, [In] IntPtr ppCallResult);

        [PreserveSig]
        int DeleteClassAsync([In, MarshalAs(UnmanagedType.BStr)] string strClass, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int CreateClassEnum([In, MarshalAs(UnmanagedType.BStr)] string strSuperclass, [In] int lFlags, [In] IWbemContext pCtx, [Out] out IEnumWbemClassObject ppEnum);

        [PreserveSig]
        int CreateClassEnumAsync([In, MarshalAs(UnmanagedType.BStr)] string strSuperclass, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int PutInstance([In] IWbemClassObject pInst, [In] int lFlags, [In] IWbemContext pCtx, [In] IntPtr ppCallResult);

        [PreserveSig]
        int PutInstanceAsync([In] IWbemClassObject pInst, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int DeleteInstance([In, MarshalAs(UnmanagedType.BStr)] string strObjectPath, [In] int lFlags, [In] IWbemContext pCtx, [In] IntPtr ppCallResult);

        [PreserveSig]
        int DeleteInstanceAsync([In, MarshalAs(UnmanagedType.BStr)] string strObjectPath, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int CreateInstanceEnum([In, MarshalAs(UnmanagedType.BStr)] string strFilter, [In] int lFlags, [In] IWbemContext pCtx, [Out] out IEnumWbemClassObject ppEnum);

        [PreserveSig]
        int CreateInstanceEnumAsync([In, MarshalAs(UnmanagedType.BStr)] string strFilter, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int ExecQuery([In, MarshalAs(UnmanagedType.BStr)] string strQueryLanguage, [In, MarshalAs(UnmanagedType.BStr)] string strQuery, [In] int lFlags, [In] IWbemContext pCtx, [Out] out IEnumWbemClassObject ppEnum);

        [PreserveSig]
        int ExecQueryAsync([In, MarshalAs(UnmanagedType.BStr)] string strQueryLanguage, [In, MarshalAs(UnmanagedType.BStr)] string strQuery, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int ExecNotificationQuery([In, MarshalAs(UnmanagedType.BStr)] string strQueryLanguage, [In, MarshalAs(UnmanagedType.BStr)] string strQuery, [In] int lFlags, [In] IWbemContext pCtx, [Out] out IEnumWbemClassObject ppEnum);

        [PreserveSig]
        int ExecNotificationQueryAsync([In, MarshalAs(UnmanagedType.BStr)] string strQueryLanguage, [In, MarshalAs(UnmanagedType.BStr)] string strQuery, [In] int lFlags, [In] IWbemContext pCtx, [In] IWbemObjectSink pResponseHandler);

        [PreserveSig]
        int ExecMethod([In, MarshalAs(UnmanagedType.BStr)] string strObjectPath, [In, MarshalAs(UnmanagedType.BStr)] string strMethodName, [In] int lFlags, [In] IWbemContext pCtx,
            [In] IWbemClassObject pInParams, [In, Out] ref IWbemClassObject ppOutParams, [In] IntPtr ppCallResult);

        [PreserveSig]
        int ExecMethodAsync([In, MarshalAs(UnmanagedType.BStr)] string strObjectPath, [In, MarshalAs(UnmanagedType.BStr)] string strMethodName, [In] int lFlags, [In] IWbemContext pCtx,
            [In] IWbemClassObject pInParams, [In] IWbemObjectSink pResponseHandler);
    }

    [ComImport, Guid("1BE41571-91DD-11D1-AEB2-00C04FB68820"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemProviderInitSink
    {
        [PreserveSig]
        int SetStatus([In] int lStatus, [In] int lFlags);
    }

    [ComImport, Guid("1BE41572-91DD-11D1-AEB2-00C04FB68820"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemProviderInit
    {
        [PreserveSig]
        int Initialize([In, MarshalAs(UnmanagedType.LPWStr)] string wszUser, [In] int lFlags, [In, MarshalAs(UnmanagedType.LPWStr)] string wszNamespace,
            [In, MarshalAs(UnmanagedType.LPWStr)] string wszLocale, [In] IWbemServices pNamespace, [In] IWbemContext pCtx, [In] IWbemProviderInitSink pInitSink);
    }

    [ComImport, Guid("B7B31DF9-D515-11D3-A11C-00105A1F515A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWbemShutdown
    {
        [PreserveSig]
        int Shutdown([In] int uReason, [In] uint uMaxMilliseconds, [In] IWbemContext pCtx);
    }
}
