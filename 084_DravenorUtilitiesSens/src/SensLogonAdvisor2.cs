using System;
using SensEvents;

namespace Dravenor.Utilities.Sens
{
  /// <summary>
  /// SENS session event sink: subscribes itself to the event system when created and turns the
  /// logon, logoff, disconnect and reconnect callbacks into managed events carrying the user name
  /// and session id. Dispose removes the subscription.
  /// </summary>
  public class SensLogonAdvisor2 : ISensLogon2, IDisposable
  {
    private readonly string subscriptionId = Guid.NewGuid().ToString("B");
    public event EventHandler<SensLogon2EventArgs> OnLogon;
    public event EventHandler<SensLogon2EventArgs> OnLogoff;
    public event EventHandler<SensLogon2EventArgs> OnSessionDisconnected;
    public event EventHandler<SensLogon2EventArgs> OnSessionReconnected;
    public SensLogonAdvisor2()
    {
      SensEventsRegistration.SubscribeToEvents("SENS session events", "SensLogonAdvisor2", subscriptionId, this, typeof (ISensLogon2));
    }
    void ISensLogon2.Logon(string bstrUserName, uint dwSessionId)
    {
      Raise(OnLogon, bstrUserName, dwSessionId);
    }
    void ISensLogon2.Logoff(string bstrUserName, uint dwSessionId)
    {
      Raise(OnLogoff, bstrUserName, dwSessionId);
    }
    void ISensLogon2.SessionDisconnect(string bstrUserName, uint dwSessionId)
    {
      Raise(OnSessionDisconnected, bstrUserName, dwSessionId);
    }
    void ISensLogon2.SessionReconnect(string bstrUserName, uint dwSessionId)
    {
      Raise(OnSessionReconnected, bstrUserName, dwSessionId);
    }
    void ISensLogon2.PostShell(string bstrUserName, uint dwSessionId)
    {
    }
    private void Raise(EventHandler<SensLogon2EventArgs> handler, string username, uint sessionId)
    {
      if (handler != null)
      {
        handler(this, new SensLogon2EventArgs { Username = username, SessionId = sessionId });
      }
    }
    public void Dispose()
    {
      SensEventsRegistration.UnsubscribeToEvents(subscriptionId);
    }
  }
}
