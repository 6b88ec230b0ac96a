using System;

namespace Dravenor.Utilities.Sens
{
  /// <summary>
  /// Carries the user name for a logon event that reports no session.
  /// </summary>
  public class SensLogonEventArgs : EventArgs
  {
    private string username;
    public SensLogonEventArgs()
    {
    }
    public string Username
    {
      get
      {
        return username;
      }
      set
      {
        username = value;
      }
    }
  }
}
