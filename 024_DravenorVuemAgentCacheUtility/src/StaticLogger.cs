/*
 * Console logger handed to the cache sync client: exceptions, events and warnings are all printed
 * the same way, as "codePath: message". InitLog does nothing, so no setup call is needed.
 */
using Dravenor.Utilities.Common;
using System;

namespace Dravenor.Vuem.AgentCacheUtility
{
    class StaticLogger : ILogger
    {
        public void AddException(string codePath, string message)
        {
            Console.WriteLine("{0}: {1}", codePath, message);
        }

        public void AddEvent(string codePath, string message)
        {
            Console.WriteLine("{0}: {1}", codePath, message);
        }

        public void AddWarning(string codePath, string message)
        {
            Console.WriteLine("{0}: {1}", codePath, message);
        }

        public void InitLog()
        {
        }
    }
}
