/*
 * Provides two test helpers: a logger that records each entry in a queue for later assertions, and
 * a base class that clears chosen process-wide singletons. The base constructor calls Dispose, so
 * each test starts with those singletons unset. Disposing the test clears them again for the next
 * test.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Linq;
using Dravenor.Utilities.Common;

namespace Tests.AgentHost014
{
    // Keeps every entry as "<kind> <code path> <message>".
    internal sealed class RecordingLogger : ILogger
    {
        /// <summary>
        /// A concurrent queue lets code that logs from other threads enqueue while a test
        /// enumerates the entries.
        /// </summary>
        public readonly ConcurrentQueue<string> Entries = new ConcurrentQueue<string>();

        public void AddException(string codePath, string message) => Entries.Enqueue("Exception " + codePath + " " + message);
        public void AddEvent(string codePath, string message) => Entries.Enqueue("Event " + codePath + " " + message);
        public void AddWarning(string codePath, string message) => Entries.Enqueue("Warning " + codePath + " " + message);
        public void InitLog() { }

        /// <summary>
        /// Kind must be the entry's prefix, but text may appear anywhere. For example,
        /// Has("Warning", "type 5") matches "Warning &lt;path&gt; Unknown elevation request type
        /// 5".
        /// </summary>
        public bool Has(string kind, string text) => Entries.Any(e => e.StartsWith(kind) && e.Contains(text));
    }

    // The start and the proxy service set process-wide singletons that other parts' tests set up
    // their own way: each test here leaves them unset again.
    public abstract class SingletonResettingTests : IDisposable
    {
        protected SingletonResettingTests()
        {
            Dispose();
        }

        public void Dispose()
        {
            foreach (var type in new[] { typeof(Obrotro.Wem.Common.Data.Agent.Sqlite.AgentSqliteHelper), typeof(Dravenor.Common.Data.Agent.Proxy.GroupPolicy.GroupPolicyStore),
                typeof(Dravenor.Vuem.Agent.Upgrade.Controllers.AgentUpgradeHelper), typeof(Dravenor.Common.Data.Agent.Proxy.UserProcessEventManager) })
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Only static fields typed as the declaring class itself, meaning its instance
                    // slots, are set to null. Other static state on these types is left as it is.
                    if (field.FieldType == type) field.SetValue(null, null);
                }
            }
            // The cache helper is reset through its own Initialize call with null rather than by
            // reflection.
            Dravenor.Common.Data.Agent.AgentCacheHelper.Initialize(null);
        }
    }
}
