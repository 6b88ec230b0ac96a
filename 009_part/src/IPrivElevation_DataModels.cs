/*
 * Declares the contracts the elevation code uses to reach an agent and to signal policy changes,
 * plus a COM interop interface to a native policy engine. IAgentProvider hands out an
 * IAgentChannel, whose connection can be checked, whose state can be read and which can be
 * disconnected. IPolicyNotifier carries a single change signal. IPolicyEngine classifies files and
 * returns rule collections and extensions per file type. It also hashes files, reads publisher
 * data, normalizes paths, compiles rule XML and enumerates installed packages.
 */
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal interface IAgentProvider
{
    IAgentChannel GetAgent();
}

internal interface IAgentChannel
{
    bool IsConnected();

    object GetState();

    void Disconnect();
}

internal interface IPolicyNotifier
{
    void NotifyChanged();
}

/// <summary>
/// ComImport with this Guid binds the interface to the native engine's dual interface. Each DispId
/// must match the engine's dispatch ids, and the declaration order must match its vtable for
/// early-bound calls.
/// </summary>
[ComImport]
[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
[Guid("D500522D-465B-4C83-8008-00C4EC90A859")]
public interface IPolicyEngine
{
    [return: ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
    [DispId(1)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    FileType GetFileType([In][MarshalAs(UnmanagedType.BStr)] string FilePath);

    [return: MarshalAs(UnmanagedType.BStr)]
    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    string GetFileRuleCollection([In][ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType type);

    [return: MarshalAs(UnmanagedType.BStr)]
    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    string GetFileExtensions([In][ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType type);

    /// <summary>
    /// The engine returns a SAFEARRAY of unsigned bytes, which arrives as a managed byte array.
    /// </summary>
    [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    byte[] CalculateFileHash([In][MarshalAs(UnmanagedType.BStr)] string FilePath);

    /// <summary>
    /// The publisher details come back through BSTR out parameters, with the version as a 64-bit
    /// integer.
    /// </summary>
    [DispId(5)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void CalculateFilePublisher([In][MarshalAs(UnmanagedType.BStr)] string FilePath, [MarshalAs(UnmanagedType.BStr)] out string PublisherName, [MarshalAs(UnmanagedType.BStr)] out string ProductName, [MarshalAs(UnmanagedType.BStr)] out string BinaryName, out ulong VersionUInt64);

    [return: MarshalAs(UnmanagedType.BStr)]
    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    string NormalizeFilePath([In][MarshalAs(UnmanagedType.BStr)] string FilePath);

    [return: MarshalAs(UnmanagedType.BStr)]
    [DispId(7)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    string EncodeFilePublisherInformation([In][MarshalAs(UnmanagedType.BStr)] string PublisherInfo, [In] int nPublisherInfo);

    [return: MarshalAs(UnmanagedType.BStr)]
    [DispId(8)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    string DecodeFilePublisherInformation([In][MarshalAs(UnmanagedType.BStr)] string EncodedPublisherInfo);

    [return: MarshalAs(UnmanagedType.BStr)]
    [DispId(9)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    string CompileRule([In][MarshalAs(UnmanagedType.BStr)] string RuleXml);

    [DispId(10)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void CalculateAppxFilePublisher([In][MarshalAs(UnmanagedType.BStr)] string PackageFullName, [MarshalAs(UnmanagedType.BStr)] out string pSubject, [MarshalAs(UnmanagedType.BStr)] out string pProductName, [MarshalAs(UnmanagedType.BStr)] out string pPackageName, out ulong pVersion);

    /// <summary>
    /// Opens a package enumeration handle. GetNextPackageInfo is then called with that handle for
    /// each package, and ClosePackageHandle releases it at the end.
    /// </summary>
    [DispId(11)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void FindPackages(out int hFind);

    [DispId(12)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetNextPackageInfo([In] int hFind, [MarshalAs(UnmanagedType.BStr)] out string pPackageFullName, [MarshalAs(UnmanagedType.BStr)] out string pProductName, out ulong pVersion, [MarshalAs(UnmanagedType.BStr)] out string pPublisherName, [MarshalAs(UnmanagedType.BStr)] out string pInstallLocation, [MarshalAs(UnmanagedType.BStr)] out string pPackageRootDirectory);

    [DispId(13)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ClosePackageHandle([In] int hFind);

    [DispId(14)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    uint GetImmersiveBackgroundColor();
}
