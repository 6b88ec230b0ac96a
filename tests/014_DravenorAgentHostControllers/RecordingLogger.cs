using System.Collections.Concurrent;
using System.Linq;
using Dravenor.Utilities.Common;

namespace Tests.AgentHost014
{
    // Keeps every entry as "<kind> <code path> <message>".
    internal sealed class RecordingLogger : ILogger
    {
        public readonly ConcurrentQueue<string> Entries = new ConcurrentQueue<string>();

        public void AddException(string codePath, string message) => Entries.Enqueue("Exception " + codePath + " " + message);
        public void AddEvent(string codePath, string message) => Entries.Enqueue("Event " + codePath + " " + message);
        public void AddWarning(string codePath, string message) => Entries.Enqueue("Warning " + codePath + " " + message);
        public void InitLog() { }

        public bool Has(string kind, string text) => Entries.Any(e => e.StartsWith(kind) && e.Contains(text));
    }
}
