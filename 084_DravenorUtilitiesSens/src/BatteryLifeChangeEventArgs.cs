/*
 * Carries a remaining battery time as a TimeSpan in an event argument, set through its property
 * after construction.
 */
using System;

namespace Dravenor.Utilities.Sens
{
  public class BatteryLifeChangeEventArgs : EventArgs
  {
    private TimeSpan batteryLife;
    public BatteryLifeChangeEventArgs()
    {
    }
    public TimeSpan BatteryLife
    {
      get
      {
        return batteryLife;
      }
      set
      {
        batteryLife = value;
      }
    }
  }
}
