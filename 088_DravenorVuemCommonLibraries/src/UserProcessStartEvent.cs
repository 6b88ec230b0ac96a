/*
 * An event trigger whose constructor sets EventType to ProcessStart after the base constructor
 * runs; UserProcesses starts null.
 */
using System;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class UserProcessStartEvent : EventTriggerBase
    {

        public UserProcessStartEvent() : base()
        {
            EventType = EventTriggerType.ProcessStart;
        }

        public List<String> UserProcesses { get; set; }

    }
}
