// Interop for the COM+ event system (es.dll, type library "EventSystemLib"), which a COM reference
// would generate and embed; written from the eventsys.h declarations, with only what
// SensEventsRegistration calls. Dual interfaces, so every vtable slot up to the last member used is
// declared in its native order (strings go as BSTR, the COM default). Works on Windows only: Mono
// has no COM here.
namespace EventSystemLib
{
  using System.Runtime.InteropServices;

  [ComImport, Guid("4E14FB9F-2E22-11D1-9964-00C04FBBB345"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  internal interface IEventSystem
  {
    [return: MarshalAs(UnmanagedType.IUnknown)]
    object Query(string progID, string queryCriteria, out int errorIndex);

    void Store(string ProgID, [MarshalAs(UnmanagedType.IUnknown)] object pInterface);

    void Remove(string progID, string queryCriteria, out int errorIndex);
  }

  [ComImport, Guid("4A6B0E15-2E38-11D1-9965-00C04FBBB345"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
  internal interface IEventSubscription
  {
    string SubscriptionID { get; set; }
    string SubscriptionName { get; set; }
    string PublisherID { get; set; }
    string EventClassID { get; set; }
    string MethodName { get; set; }
    string SubscriberCLSID { get; set; }
    object SubscriberInterface { [return: MarshalAs(UnmanagedType.IUnknown)] get; [param: MarshalAs(UnmanagedType.IUnknown)] set; }
    bool PerUser { [return: MarshalAs(UnmanagedType.Bool)] get; [param: MarshalAs(UnmanagedType.Bool)] set; }
    string OwnerSID { get; set; }
    bool Enabled { [return: MarshalAs(UnmanagedType.Bool)] get; [param: MarshalAs(UnmanagedType.Bool)] set; }
    string Description { get; set; }
    string MachineName { get; set; }
    void GetPublisherProperty(string bstrPropertyName, out object propertyValue);
    void PutPublisherProperty(string bstrPropertyName, ref object propertyValue);
    void RemovePublisherProperty(string bstrPropertyName);
    [return: MarshalAs(UnmanagedType.Interface)]
    object GetPublisherPropertyCollection();
    void GetSubscriberProperty(string bstrPropertyName, out object propertyValue);
    void PutSubscriberProperty(string bstrPropertyName, ref object propertyValue);
    void RemoveSubscriberProperty(string bstrPropertyName);
    [return: MarshalAs(UnmanagedType.Interface)]
    object GetSubscriberPropertyCollection();
    string InterfaceID { get; set; }
  }

  /// <summary>
  /// The event subscription coclass (CLSID_CEventSubscription).
  /// </summary>
  [ComImport, Guid("7542E960-79C7-11D1-88F9-0080C7D771BF")]
  internal class CEventSubscription
  {
  }

  /// <summary>
  /// The event system coclass (CLSID_CEventSystem).
  /// </summary>
  [ComImport, Guid("4E14FBA2-2E22-11D1-9964-00C04FBBB345")]
  internal class CEventSystem
  {
  }
}
