// Interop for the SENS logon event interfaces (sensevts.h, type library "SensEvents") that a
// subscriber implements; written from Microsoft's public declarations. SENS calls them through
// the event system subscriptions that SensEventsRegistration stores.
namespace SensEvents
{
  using System.Runtime.InteropServices;

  [ComImport, Guid("D597BAB3-5B9F-11D1-8DD2-00AA004ABD5E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface ISensLogon
  {
    [DispId(1)] void Logon(string bstrUserName);
    [DispId(2)] void Logoff(string bstrUserName);
    [DispId(3)] void StartShell(string bstrUserName);
    [DispId(4)] void DisplayLock(string bstrUserName);
    [DispId(5)] void DisplayUnlock(string bstrUserName);
    [DispId(6)] void StartScreenSaver(string bstrUserName);
    [DispId(7)] void StopScreenSaver(string bstrUserName);
  }

  [ComImport, Guid("D597BAB4-5B9F-11D1-8DD2-00AA004ABD5E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface ISensLogon2
  {
    [DispId(1)] void Logon(string bstrUserName, uint dwSessionId);
    [DispId(2)] void Logoff(string bstrUserName, uint dwSessionId);
    [DispId(3)] void SessionDisconnect(string bstrUserName, uint dwSessionId);
    [DispId(4)] void SessionReconnect(string bstrUserName, uint dwSessionId);
    [DispId(5)] void PostShell(string bstrUserName, uint dwSessionId);
  }
}
