using System;
using System.Runtime.InteropServices;

// Native Wifi (wlanapi.h, windot11.h) types that WlanNative and WlanConversions pass to and read from
// wlanapi.dll, laid out as the public Native Wifi API documentation gives them. Enums carry only the
// values the code uses.
namespace Dravenor.Wifi.Helper
{
  /// <summary>WLAN_REASON_CODE.</summary>
  public enum WlanReasonCode
  {
    Success = 0,
  }

  /// <summary>WLAN_INTF_OPCODE.</summary>
  public enum WlanIntfOpcode
  {
  }

  /// <summary>WLAN_OPCODE_VALUE_TYPE.</summary>
  public enum WlanOpcodeValueType
  {
  }

  /// <summary>The dwFlags of WlanGetAvailableNetworkList.</summary>
  [Flags]
  public enum WlanGetAvailableNetworkFlags
  {
  }

  /// <summary>The WLAN_PROFILE_* flags of WlanSetProfile and WlanGetProfile.</summary>
  [Flags]
  public enum WlanProfileFlags
  {
  }

  /// <summary>The WLAN_READ_ACCESS / WLAN_EXECUTE_ACCESS / WLAN_WRITE_ACCESS rights.</summary>
  [Flags]
  public enum WlanAccess
  {
  }

  /// <summary>The WLAN_NOTIFICATION_SOURCE_* flags.</summary>
  [Flags]
  public enum WlanNotificationSource
  {
  }

  /// <summary>DOT11_BSS_TYPE.</summary>
  public enum Dot11BssType
  {
  }

  /// <summary>The dwFlags of WlanSetProfileEapXmlUserData.</summary>
  [Flags]
  public enum SetEapUserDataMode
  {
  }

  /// <summary>WLAN_NOTIFICATION_DATA, handed to the notification callback.</summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct WlanNotificationData
  {
    public WlanNotificationSource notificationSource;
    public int notificationCode;
    public Guid interfaceGuid;
    public int dataSize;
    public IntPtr dataPtr;
  }

  /// <summary>WLAN_CONNECTION_NOTIFICATION_DATA, the payload of connection notifications.</summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct WlanConnectionNotificationData
  {
    public int wlanConnectionMode;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string profileName;
    public uint ssidLength;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] ssid;
    public Dot11BssType dot11BssType;
    public bool securityEnabled;
    public WlanReasonCode wlanReasonCode;
    public uint flags;
    /// <summary>strProfileXml: text that runs on past the struct; WlanConversions reads it from this field's offset.</summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
    public string profileXml;
  }

  /// <summary>WLAN_CONNECTION_PARAMETERS of WlanConnect.</summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct WlanConnectionParameters
  {
    public int wlanConnectionMode;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string profile;
    public IntPtr dot11SsidPtr;
    public IntPtr desiredBssidListPtr;
    public Dot11BssType dot11BssType;
    public uint flags;
  }
}
