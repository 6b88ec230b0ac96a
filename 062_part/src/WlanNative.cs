/*
 * Declares the P/Invoke entry points into wlanapi.dll for opening a client handle, listing
 * interfaces and networks, managing profiles, connecting, disconnecting and receiving
 * notifications. Every function except WlanFreeMemory reports a uint Win32 status, which
 * ThrowOnError turns into an exception when it is non-zero. A session starts with WlanOpenHandle,
 * passes the returned handle to the other calls and ends with WlanCloseHandle; lists and strings
 * handed back through out IntPtr belong to the native side and are released with WlanFreeMemory.
 */
#pragma warning disable
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Dravenor.Wifi.Helper;

internal static class WlanNative
{
  /// <summary>
  /// clientHandle is only meaningful when this call returns zero, and it is the handle every other
  /// call here takes first.
  /// </summary>
  [DllImport("wlanapi.dll", EntryPoint = "WlanOpenHandle")]
  public static extern uint WlanOpenHandle([In] uint clientVersion, [In] [Out] IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

  [DllImport("wlanapi.dll", EntryPoint = "WlanCloseHandle")]
  public static extern uint WlanCloseHandle([In] IntPtr clientHandle, [In] [Out] IntPtr reserved);

  /// <summary>
  /// interfaceList points to a native buffer that callers read with Marshal and then pass to
  /// WlanFreeMemory.
  /// </summary>
  [DllImport("wlanapi.dll", EntryPoint = "WlanEnumInterfaces")]
  public static extern uint WlanEnumInterfaces([In] IntPtr clientHandle, [In] [Out] IntPtr reserved, out IntPtr interfaceList);

  /// <summary>
  /// Guid parameters marshaled as LPStruct reach the native code as a pointer to the GUID; data
  /// receives dataSize bytes that also need WlanFreeMemory.
  /// </summary>
  [DllImport("wlanapi.dll", EntryPoint = "WlanQueryInterface")]
  public static extern uint WlanQueryInterface([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] WlanIntfOpcode opCode, [In] [Out] IntPtr reserved, out int dataSize, out IntPtr data, out WlanOpcodeValueType opcodeValueType);

  [DllImport("wlanapi.dll", EntryPoint = "WlanSetInterface")]
  public static extern uint WlanSetInterface([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] WlanIntfOpcode opCode, [In] uint dataSize, [In] IntPtr data, [In] [Out] IntPtr reserved);

  [DllImport("wlanapi.dll", EntryPoint = "WlanScan")]
  public static extern uint WlanScan([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] IntPtr dot11Ssid, [In] IntPtr ieData, [In] [Out] IntPtr reserved);

  [DllImport("wlanapi.dll", EntryPoint = "WlanGetAvailableNetworkList")]
  public static extern uint WlanGetAvailableNetworkList([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] WlanGetAvailableNetworkFlags flags, [In] [Out] IntPtr reserved, out IntPtr availableNetworkList);

  /// <summary>
  /// profileXml and allUserProfileSecurity go out as UTF-16 strings; when the call fails,
  /// reasonCode can be turned into text with WlanConversions.GetReasonText.
  /// </summary>
  [DllImport("wlanapi.dll", EntryPoint = "WlanSetProfile")]
  public static extern uint WlanSetProfile([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] WlanProfileFlags flags, [In] [MarshalAs(UnmanagedType.LPWStr)] string profileXml, [In] [Optional] [MarshalAs(UnmanagedType.LPWStr)] string allUserProfileSecurity, [In] bool overwrite, [In] IntPtr reserved, out WlanReasonCode reasonCode);

  /// <summary>
  /// profileXml comes back as a native UTF-16 pointer, to be read into a string and then freed with
  /// WlanFreeMemory.
  /// </summary>
  [DllImport("wlanapi.dll", EntryPoint = "WlanGetProfile")]
  public static extern uint WlanGetProfile([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] [MarshalAs(UnmanagedType.LPWStr)] string profileName, [In] IntPtr reserved, out IntPtr profileXml, [Optional] out WlanProfileFlags flags, [Optional] out WlanAccess grantedAccess);

  [DllImport("wlanapi.dll", EntryPoint = "WlanGetProfileList")]
  public static extern uint WlanGetProfileList([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] IntPtr reserved, out IntPtr profileList);

  [DllImport("wlanapi.dll", EntryPoint = "WlanFreeMemory")]
  public static extern void WlanFreeMemory(IntPtr memory);

  [DllImport("wlanapi.dll", EntryPoint = "WlanReasonCodeToString")]
  public static extern uint WlanReasonCodeToString([In] WlanReasonCode reasonCode, [In] int bufferSize, [In] [Out] StringBuilder stringBuffer, IntPtr reserved);

  /// <summary>
  /// The delegate passed as funcCallback must stay referenced from managed code for as long as the
  /// registration lasts, because the runtime does not keep it alive for native callers.
  /// </summary>
  [DllImport("wlanapi.dll", EntryPoint = "WlanRegisterNotification")]
  public static extern uint WlanRegisterNotification([In] IntPtr clientHandle, [In] WlanNotificationSource notifSource, [In] bool ignoreDuplicate, [In] WlanNative.WlanNotificationCallback funcCallback, [In] IntPtr callbackContext, [In] IntPtr reserved, out WlanNotificationSource prevNotifSource);

  [DllImport("wlanapi.dll", EntryPoint = "WlanConnect")]
  public static extern uint WlanConnect([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] ref WlanConnectionParameters connectionParameters, IntPtr reserved);

  [DllImport("wlanapi.dll", EntryPoint = "WlanDeleteProfile")]
  public static extern uint WlanDeleteProfile([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] [MarshalAs(UnmanagedType.LPWStr)] string profileName, IntPtr reserved);

  [DllImport("wlanapi.dll", EntryPoint = "WlanDisconnect")]
  public static extern uint WlanDisconnect([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, IntPtr reserved);

  [DllImport("wlanapi.dll", EntryPoint = "WlanGetNetworkBssList")]
  public static extern uint WlanGetNetworkBssList([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] IntPtr dot11Ssid, [In] Dot11BssType dot11BssType, [In] bool securityEnabled, IntPtr reserved, out IntPtr bssList);

  [DllImport("wlanapi.dll", EntryPoint = "WlanSetProfileEapXmlUserData")]
  public static extern uint WlanSetProfileEapXmlUserData([In] IntPtr clientHandle, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, [In] [MarshalAs(UnmanagedType.LPWStr)] string profileName, [In] SetEapUserDataMode flags, [In] [MarshalAs(UnmanagedType.LPWStr)] string eapXmlUserData, IntPtr reserved);

  /// <summary>
  /// Zero is success and passes silently; any other code, such as 87, becomes a Win32Exception
  /// whose NativeErrorCode is 87 and whose message comes from the system.
  /// </summary>
  [DebuggerStepThrough]
  internal static void ThrowOnError(uint win32ErrorCode)
  {
    if (win32ErrorCode != 0U)
      throw new Win32Exception((int) win32ErrorCode);
  }

  /// <summary>
  /// Native code calls this with notificationData by reference, and
  /// WlanConversions.GetConnectionNotification takes that struct by ref to decode connection
  /// events.
  /// </summary>
  public delegate void WlanNotificationCallback(ref WlanNotificationData notificationData, IntPtr context);
}
