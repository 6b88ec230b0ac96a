/*
 * Opens or creates the named auto-reset event, signals it once, then closes this handle.
 */
using System;
using System.Threading;

namespace Helper
{
    class SignalEvent
    {
        public SignalEvent(String EventName)
        {
            EventWaitHandle ev = new EventWaitHandle(false, EventResetMode.AutoReset, EventName);
            ev.Set();
            ev.Close();
        }
    }
}
