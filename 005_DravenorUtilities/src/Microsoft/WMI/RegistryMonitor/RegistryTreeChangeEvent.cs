/*
 * Accepts a WMI event object whose class is RegistryTreeChangeEvent, or a class derived from it,
 * and keeps it for typed reads of Hive, RootPath and TIME_CREATED. Each read fetches the value by
 * name at call time. RegistryTreeChangedEventArgs hands one such wrapper to handlers of an
 * EventArgs-based event.
 */
using System;
using System.Management;

namespace Dravenor.Utilities.Microsoft.WMI.RegistryMonitor
{
    /// <summary>
    /// Typed wrapper over the WMI RegistryTreeChangeEvent class in Root\Default, built from an
    /// event payload such as e.NewEvent.
    /// </summary>
    public class RegistryTreeChangeEvent
    {
        private static string CreatedClassName = "RegistryTreeChangeEvent";

        private readonly ManagementBaseObject baseObject;

        public RegistryTreeChangeEvent(ManagementBaseObject theObject)
        {
            if (!CheckIfProperClass(theObject))
                throw new ArgumentException("Class path does not match expected value.");

            baseObject = theObject;
        }

        public string Hive
        {
            get { return (string)(baseObject["Hive"]); }
        }

        public string RootPath
        {
            get { return (string)(baseObject["RootPath"]); }
        }

        public ulong TIME_CREATED
        {
            // A null TIME_CREATED reads as 0; a present value must be boxed as ulong for the
            // unboxing cast to succeed.
            get { return baseObject["TIME_CREATED"] == null ? 0 : (ulong)(baseObject["TIME_CREATED"]); }
        }

        public ManagementBaseObject LateBoundObject
        {
            get { return baseObject; }
        }

        /// <summary>
        /// Matches the class name, or a derived class listing it in __DERIVATION.
        /// </summary>
        private static bool CheckIfProperClass(ManagementBaseObject theObj)
        {
            if (theObj == null)
                return false;

            // An exact class name match, ignoring case, passes at once without looking at
            // ancestors.
            if (string.Compare((string)(theObj["__CLASS"]), CreatedClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                return true;

            // __DERIVATION lists ancestor class names. For example, an object of a derived class
            // whose list holds "registrytreechangeevent" passes inside the loop, since the compare
            // ignores case. A null list rejects the object.
            Array parentArray = (Array)(theObj["__DERIVATION"]);
            if (parentArray != null)
            {
                for (int i = 0; i < parentArray.Length; i++)
                {
                    if (string.Compare((string)(parentArray.GetValue(i)), CreatedClassName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        return true;
                }
            }
            return false;
        }
    }

    public class RegistryTreeChangedEventArgs : EventArgs
    {
        private RegistryTreeChangeEvent _RegistryTreeChangeEvent;
        /// <summary>
        /// Data is stored as given with no check, so RegistryTreeChangeData can be null.
        /// </summary>
        public RegistryTreeChangedEventArgs(RegistryTreeChangeEvent Data)
        {
            _RegistryTreeChangeEvent = Data;
        }
        public RegistryTreeChangeEvent RegistryTreeChangeData
        {
            get { return _RegistryTreeChangeEvent; }
        }
    }
}
