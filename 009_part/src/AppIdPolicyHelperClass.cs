/*
 * Exposes the Windows application identity policy engine, a COM class created from the CLSID in
 * the Guid attribute, to managed code. Each extern member has no body, and the runtime sends the
 * call to the registered component. Callers such as GetFileMatchInfo create an instance and ask it
 * for a file's hash and publisher details. A failing HRESULT reaches the caller as an exception,
 * so those calls sit inside try/catch. The package members share one handle: FindPackages returns
 * it, GetNextPackageInfo reads packages with it, and ClosePackageHandle releases it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;

/// <summary>
/// COM-creatable class of the Windows application identity policy engine; its members forward
/// to the registered component by DispId and keep the order of IPolicyEngine.
/// </summary>
[ComImport, ClassInterface(ClassInterfaceType.None), Guid("0AEA3667-1039-43FF-8D21-B1A162090671"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
public sealed class AppIdPolicyHelperClass : IPolicyEngine
{
    [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
    [return: ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
    public extern FileType GetFileType([In, MarshalAs(UnmanagedType.BStr)] string FilePath);

    [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public extern string GetFileRuleCollection([In, ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType type);

    [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public extern string GetFileExtensions([In, ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType type);

    /// <summary>
    /// The engine returns a SAFEARRAY of unsigned bytes, which is marshaled into a new byte[].
    /// GetFileMatchInfo wraps that array in a GeneralFileHash.
    /// </summary>
    [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
    public extern byte[] CalculateFileHash([In, MarshalAs(UnmanagedType.BStr)] string FilePath);

    /// <summary>
    /// A single call fills all four out values. The version comes packed into one ulong, which
    /// GetFileMatchInfo turns into text through FileVersion.
    /// </summary>
    [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
    public extern void CalculateFilePublisher([In, MarshalAs(UnmanagedType.BStr)] string FilePath, [MarshalAs(UnmanagedType.BStr)] out string PublisherName, [MarshalAs(UnmanagedType.BStr)] out string ProductName, [MarshalAs(UnmanagedType.BStr)] out string BinaryName, out ulong VersionUInt64);

    [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public extern string NormalizeFilePath([In, MarshalAs(UnmanagedType.BStr)] string FilePath);

    [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public extern string EncodeFilePublisherInformation([In, MarshalAs(UnmanagedType.BStr)] string PublisherInfo, [In] int nPublisherInfo);

    [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public extern string DecodeFilePublisherInformation([In, MarshalAs(UnmanagedType.BStr)] string EncodedPublisherInfo);

    [DispId(9), MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public extern string CompileRule([In, MarshalAs(UnmanagedType.BStr)] string RuleXml);

    [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
    public extern void CalculateAppxFilePublisher([In, MarshalAs(UnmanagedType.BStr)] string PackageFullName, [MarshalAs(UnmanagedType.BStr)] out string pSubject, [MarshalAs(UnmanagedType.BStr)] out string pProductName, [MarshalAs(UnmanagedType.BStr)] out string pPackageName, out ulong pVersion);

    /// <summary>
    /// The hFind returned here is the handle that GetNextPackageInfo and then ClosePackageHandle
    /// take.
    /// </summary>
    [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
    public extern void FindPackages(out int hFind);

    /// <summary>
    /// Each call fills the six out values for one package reached through hFind.
    /// </summary>
    [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
    public extern void GetNextPackageInfo([In] int hFind, [MarshalAs(UnmanagedType.BStr)] out string pPackageFullName, [MarshalAs(UnmanagedType.BStr)] out string pProductName, out ulong pVersion, [MarshalAs(UnmanagedType.BStr)] out string pPublisherName, [MarshalAs(UnmanagedType.BStr)] out string pInstallLocation, [MarshalAs(UnmanagedType.BStr)] out string pPackageRootDirectory);

    [DispId(13), MethodImpl(MethodImplOptions.InternalCall)]
    public extern void ClosePackageHandle([In] int hFind);

    [DispId(14), MethodImpl(MethodImplOptions.InternalCall)]
    public extern uint GetImmersiveBackgroundColor();
}
