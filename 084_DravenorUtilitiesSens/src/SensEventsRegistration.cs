/*
 * Registers and removes COM event subscriptions through one lazily created event system object.
 * Subscribing stores a subscription that holds caller-supplied names, the subscriber object and an
 * interface ID taken from a Guid attribute. Unsubscribing removes by a query built from the
 * subscription ID, using the same resolved key string as Store.
 */
using System;
using EventSystemLib;

namespace Dravenor.Utilities.Sens
{
  public static partial class SensEventsRegistration
  {
    private static IEventSystem eventSystem;
    static SensEventsRegistration()
    {
    }
    private static IEventSystem GetEventSystem()
    {
      // Created on first use and cached for all later calls.
      if (eventSystem == null)
      {
        eventSystem = new CEventSystem() as IEventSystem;
      }
      return eventSystem;
    }
    public static void SubscribeToEvents(string description, string subscriptionName, string subscriptionId, object subscribingObject, Type subscribingType)
    {
      IEventSubscription subscription = new CEventSubscription() as IEventSubscription;
      subscription.Description = description;
      subscription.SubscriptionName = subscriptionName;
      subscription.SubscriptionID = subscriptionId;
      subscription.InterfaceID = GetInterfaceId(subscribingType);
      subscription.SubscriberInterface = subscribingObject;
      GetEventSystem().Store(StringDecoder.Resolve(1813402168), subscription);
    }
    private static string GetInterfaceId(Type type)
    {
      // Inherit is true, so a Guid attribute on a base type also counts, and the first one found
      // is used.
      object[] attributes = type.GetCustomAttributes(typeof (System.Runtime.InteropServices.GuidAttribute), true);
      if (attributes.Length != 0)
      {
        return string.Format(StringDecoder.Resolve(1813402132), ((System.Runtime.InteropServices.GuidAttribute) attributes[0]).Value);
      }
      // A type with no Guid attribute fails here, before anything is stored.
      throw new ArgumentException(string.Format(StringDecoder.Resolve(1813402122), type.Name), StringDecoder.Resolve(1813402202));
    }
    public static void UnsubscribeToEvents(string subscriptionId)
    {
      string query = StringDecoder.Resolve(1813402189) + subscriptionId;
      int errorIndex;
      // The error index output is not examined.
      GetEventSystem().Remove(StringDecoder.Resolve(1813402168), query, out errorIndex);
    }
  }
}
