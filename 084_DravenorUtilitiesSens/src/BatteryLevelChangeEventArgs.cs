/*
 * Carries a battery charge level as an integer in an event argument, set through its property.
 */
using System;

namespace Dravenor.Utilities.Sens
{
  public class BatteryLevelChangeEventArgs : EventArgs
  {
    private int batteryLevel;
    public BatteryLevelChangeEventArgs()
    {
    }
    public int BatteryLevel
    {
      get
      {
        return batteryLevel;
      }
      set
      {
        batteryLevel = value;
      }
    }
  }
}
