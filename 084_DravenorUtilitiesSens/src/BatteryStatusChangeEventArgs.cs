/*
 * Carries a battery status flag value in an event argument, so combined flags such as High and
 * Charging travel as one value.
 */
using System;

namespace Dravenor.Utilities.Sens
{
  public class BatteryStatusChangeEventArgs : EventArgs
  {
    private Sens.BatteryStatusValue batteryStatus;
    public BatteryStatusChangeEventArgs()
    {
    }
    public Sens.BatteryStatusValue BatteryStatus
    {
      get
      {
        return batteryStatus;
      }
      set
      {
        batteryStatus = value;
      }
    }
  }
}
