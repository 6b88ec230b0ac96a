/*
 * Turns a JSON string into an EventTriggerData holding a list of process start and process exit
 * triggers, and turns such an object back into JSON. Deserialize reads the text as a dynamic
 * object, sends its Events value through JsonHelper a second time, and builds one typed trigger
 * for each entry whose Type it recognises. Serialize hands the whole object to JsonHelper, and
 * neither method keeps any state.
 */
using Obrotro.Wem.JsonUtilities;
using System;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class EventTriggerData
    {
        public EventTriggerData()
        {
        }

        /// <summary>
        /// Stays null when the parsed Events value yields nothing, so callers must tell a null list
        /// apart from an empty one.
        /// </summary>
        public List<EventTriggerBase> Events { get; set; }

        public static EventTriggerData Deserialize(string json)
        {
            try
            {
                // Null or empty input yields null rather than an object with no events.
                if (string.IsNullOrEmpty(json))
                    return null;

                dynamic tempData = JsonHelper.DeserializeObject(json);
                if (tempData == null)    //"null"
                    return null;

                var eventTriggerData = new EventTriggerData();
                // The Events member is parsed again rather than read as a list, and a missing
                // member throws a binder error that the catch below turns into null.
                System.Collections.IEnumerable tempEvents = JsonHelper.DeserializeObject(tempData.Events);
                if (tempEvents != null)
                {
                    eventTriggerData.Events = new List<EventTriggerBase>();

                    foreach (dynamic item in tempEvents)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        // The numeric Type is cast to the enum, and values other than the two
                        // handled cases are dropped without error.
                        EventTriggerType el = (EventTriggerType)item.Type;
                        switch (el)
                        {
                            case EventTriggerType.ProcessStart:
                                eventTriggerData.Events.Add(new UserProcessStartEvent()
                                {
                                    UserProcesses = JsonHelper.DeserializeObject<List<string>>(item.UserProcesses)
                                });
                                break;

                            case EventTriggerType.ProcessExit:
                                eventTriggerData.Events.Add(new UserProcessExitEvent()
                                {
                                    UserProcesses = JsonHelper.DeserializeObject<List<string>>(item.UserProcesses)
                                });
                                break;
                        }
                    }
                }

                return eventTriggerData;
            }
            catch
            {
                // Any parse, cast or binding failure anywhere above gives null, so a partly built
                // result is never returned.
                return null;
            }
        }

        public static string Serialize(EventTriggerData eventTriggerData)
        {
            // A null object serializes to null instead of to the JSON literal "null".
            if (eventTriggerData != null)
                return JsonHelper.Serialize(eventTriggerData, false);
            else
                return null;
        }
    }
}
