/*
 * Turns raw WLAN API data into managed values: it unpacks a connection notification payload into
 * its struct and maps a reason code to readable text through WlanNative.
 */
#pragma warning disable
using System;
using System.Runtime.InteropServices;
using Dravenor.Wifi.Helper;

internal static class WlanConversions
{
  internal static WlanConnectionNotificationData? GetConnectionNotification(ref WlanNotificationData notifyData)
  {
    int structSize = Marshal.SizeOf(typeof (WlanConnectionNotificationData));
    // A payload shorter than the managed struct yields null instead of reading past the buffer.
    if (notifyData.dataSize < structSize)
      return new WlanConnectionNotificationData?();
    WlanConnectionNotificationData structure = (WlanConnectionNotificationData) Marshal.PtrToStructure(notifyData.dataPtr, typeof (WlanConnectionNotificationData));
    // profileXml is read only for successful notifications, straight from the payload at that
    // field's byte offset as a UTF-16 string.
    if (structure.wlanReasonCode == WlanReasonCode.Success)
      structure.profileXml = Marshal.PtrToStringUni(new IntPtr(notifyData.dataPtr.ToInt64() + Marshal.OffsetOf(typeof (WlanConnectionNotificationData), "profileXml").ToInt64()));
    return new WlanConnectionNotificationData?(structure);
  }

  internal static string GetReasonText(WlanReasonCode reasonCode)
  {
    System.Text.StringBuilder buffer = new System.Text.StringBuilder(1024);
    // A zero result means the native call filled the buffer; any other result returns a fixed
    // fallback text.
    if (WlanNative.WlanReasonCodeToString(reasonCode, buffer.Capacity, buffer, IntPtr.Zero) == 0U)
      return buffer.ToString();
    buffer.Clear();
    buffer.Append("Unknown Response Code: ");
    return buffer.ToString();
  }
}
