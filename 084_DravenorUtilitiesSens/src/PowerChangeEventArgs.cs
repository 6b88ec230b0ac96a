/*
 * Carries whether the machine runs on AC power in an event argument; it reads false until set.
 */
using System;

namespace Dravenor.Utilities.Sens
{
  public class PowerChangeEventArgs : EventArgs
  {
    private bool onAcPower;
    public PowerChangeEventArgs()
    {
    }
    public bool OnAcPower
    {
      get
      {
        return onAcPower;
      }
      set
      {
        onAcPower = value;
      }
    }
  }
}
