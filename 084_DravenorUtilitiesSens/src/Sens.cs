/*
 * Answers on-demand questions about network and power state by calling Windows native functions
 * and turning their raw results into .NET types. Network queries go through the SENS API and power
 * queries through GetSystemPowerStatus. Each property makes a fresh native call and keeps no state
 * between reads. The private structs are filled by marshaling, so their layouts must match the
 * native memory layouts exactly.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Dravenor.Utilities.Sens
{
  public sealed class Sens
	{
	  /// <summary>
	  /// Private, so the class is reached only through its static members.
	  /// </summary>
	  private Sens()
	  {}
	  public static bool NetworkIsConnected
	  {
		get
		{
		  uint flags;
		  // Only the boolean result is used, and the connection flags are discarded.
		  return NativeMethods.IsNetworkAlive(out flags);
		}
	  }
	  public static Sens.NetworkConnectionType NetworkConnection
	  {
		get
		{
		  uint flags;
		  // The boolean result is ignored and the flags are cast as returned, so a value of 3
		  // reads as Lan | Wan.
		  NativeMethods.IsNetworkAlive(out flags);
		  return (Sens.NetworkConnectionType) flags;
		}
	  }
	  
	  public static bool IsHostReachable(string hostaddress)
	  {
		Sens.ConnectionQualityInfo info = new Sens.ConnectionQualityInfo();
		// Size is set to the marshaled size of the struct (four uints, 16 bytes) before the call;
		// the quality data written back is then discarded.
		info.Size = (uint) Marshal.SizeOf(typeof (Sens.ConnectionQualityInfo));
		return NativeMethods.IsDestinationReachable(hostaddress, ref info);
	  }
	  
	  public static bool PowerIsConnected
	  {
		get
		{
		  Sens.SystemPowerStatus status;
		  if (!NativeMethods.GetSystemPowerStatus(out status))
		  {
			// A Win32Exception built with no arguments reads the last native error, which
			// SetLastError = true on the import keeps available.
			throw new Win32Exception();
		  }
		  // Any nonzero byte counts as connected.
		  return status.acLineStatus != 0;
		}
	  }
	  public static int BatteryLevel
	  {
		get
		{
		  Sens.SystemPowerStatus status;
		  if (!NativeMethods.GetSystemPowerStatus(out status))
		  {
			throw new Win32Exception();
		  }
		  return status.batteryLifePercent;
		}
	  }
	  public static TimeSpan BatteryLife
	  {
		get
		{
		  Sens.SystemPowerStatus status;
		  if (!NativeMethods.GetSystemPowerStatus(out status))
		  {
			throw new Win32Exception();
		  }
		  // uint.MaxValue is mapped to TimeSpan.MinValue, so callers must check for that value
		  // before using the result as a duration.
		  if (status.batteryLifeTime == uint.MaxValue)
		  {
			return TimeSpan.MinValue;
		  }
		  // Seconds become ticks at 10,000,000 per second, so 3600 gives 36,000,000,000 ticks, one
		  // hour. The long multiplier keeps even the largest uint within range.
		  return new TimeSpan(10000000L * status.batteryLifeTime);
		}
	  }
	  public static Sens.BatteryStatusValue BatteryStatus
	  {
		get
		{
		  Sens.SystemPowerStatus status;
		  if (!NativeMethods.GetSystemPowerStatus(out status))
		  {
			throw new Win32Exception();
		  }
		  // 255 becomes Unknown, whose value 256 lies outside the byte range, so no raw flag byte
		  // can produce it.
		  if (status.batteryFlag == byte.MaxValue)
		  {
			return Sens.BatteryStatusValue.Unknown;
		  }
		  // Other bytes are cast directly, so 9 reads as High | Charging.
		  return (Sens.BatteryStatusValue) status.batteryFlag;
		}
	  }
	  [Flags]
	  public enum BatteryStatusValue
	  {
		High = 1,
		Low = 2,
		Critical = 4,
		Charging = 8,
		Nonexistent = 128,
		Unknown = 256
	  }
	  [Flags]
	  public enum NetworkConnectionType
	  {
		Lan = 1,
		Wan = 2,
		Other = 4
	  }
	  private sealed class NativeMethods
	  {
		[DllImport("SensApi.dll", EntryPoint = "IsNetworkAlive", SetLastError = true)]
		public static extern bool IsNetworkAlive(out uint flags);
		[DllImport("SensApi.dll", EntryPoint = "IsDestinationReachable", SetLastError = true)]
		public static extern bool IsDestinationReachable(string destination, ref Sens.ConnectionQualityInfo info);
		[DllImport("Kernel32.dll", EntryPoint = "GetSystemPowerStatus", SetLastError = true)]
		public static extern bool GetSystemPowerStatus(out Sens.SystemPowerStatus status);
		private NativeMethods()
		{}
	  }
	  /// <summary>
	  /// Laid out to match the native structure; only Size is set before the call.
	  /// </summary>
	  private struct ConnectionQualityInfo
	  {
		  public uint Size;
		  public uint Flags;
		  public uint InSpeed;
		  public uint OutSpeed;
	  }
	  /// <summary>
	  /// Field order and sizes mirror the native structure, and reordering them would shift every
	  /// value read.
	  /// </summary>
	  private struct SystemPowerStatus
	  {
		public byte acLineStatus;
		public byte batteryFlag;
		public byte batteryLifePercent;
		public byte reserved;
		public uint batteryLifeTime;
		public uint batteryFullLifeTime;
	  }
	  }
}
