using System;
using SensEvents;

namespace Dravenor.Utilities.Sens
{
  /// <summary>
  /// SENS logon event sink: subscribes itself to the event system when created and turns the
  /// screen unlock callback into a managed event. Dispose removes the subscription.
  /// </summary>
  public class SensLogonAdvisor : ISensLogon, IDisposable
  {
    private readonly string subscriptionId = Guid.NewGuid().ToString("B");
    public event EventHandler<SensLogonEventArgs> OnScreenUnlock;
    public SensLogonAdvisor()
    {
      SensEventsRegistration.SubscribeToEvents("SENS logon events", "SensLogonAdvisor", subscriptionId, this, typeof (ISensLogon));
    }
    void ISensLogon.Logon(string bstrUserName)
    {
    }
    void ISensLogon.Logoff(string bstrUserName)
    {
    }
    void ISensLogon.StartShell(string bstrUserName)
    {
    }
    void ISensLogon.DisplayLock(string bstrUserName)
    {
    }
    void ISensLogon.DisplayUnlock(string bstrUserName)
    {
      EventHandler<SensLogonEventArgs> handler = OnScreenUnlock;
      if (handler != null)
      {
        handler(this, new SensLogonEventArgs { Username = bstrUserName });
      }
    }
    void ISensLogon.StartScreenSaver(string bstrUserName)
    {
    }
    void ISensLogon.StopScreenSaver(string bstrUserName)
    {
    }
    public void Dispose()
    {
      SensEventsRegistration.UnsubscribeToEvents(subscriptionId);
    }
  }
}
