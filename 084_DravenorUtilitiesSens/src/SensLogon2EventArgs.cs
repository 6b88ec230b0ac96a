/*
 * Carries a user name and a numeric session ID together in an event argument; they stay null and
 * zero until set.
 */
using System;

namespace Dravenor.Utilities.Sens
{
  public class SensLogon2EventArgs : EventArgs
  {
    private string username;
    private uint sessionId;
    public SensLogon2EventArgs()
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
    public uint SessionId
    {
      get
      {
        return sessionId;
      }
      set
      {
        sessionId = value;
      }
    }
  }
}
