/*
 * Event data carrying the session key and browser name for an application launch.
 */
using System;

namespace Obrotro.Monitor.VdaPlugin
{
    public class AppLaunchEventArgs : EventArgs
    {
        public Guid SessionKey { get; set; }

        public string BrowserName { get; set; }
    }
}
