/*
 * Flag set choosing which event parts are compared; All is EventId | EventArgs.
 */
using System;

namespace Obrotro.UpdateServices.EventLogManagement
{
    [Flags]
    public enum EventComparisonCriteria
    {
        None = 0,
        EventId = 1,
        EventArgs = 2,
        All = 3
    }
}
