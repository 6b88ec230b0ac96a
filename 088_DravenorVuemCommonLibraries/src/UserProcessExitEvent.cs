/*
 * An event trigger whose constructor sets EventType to ProcessExit after the base constructor has
 * run.
 */
using System;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class UserProcessExitEvent : EventTriggerBase
    {

        public UserProcessExitEvent() : base()
        {
            EventType = EventTriggerType.ProcessExit;
        }

        public List<String> UserProcesses { get; set; }

    }
}
