using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// Keeps the newest Capacity records that modules did not write because of their level, so that
    /// after a failure Flush can write the detail that led to it to each record's module provider.
    /// </summary>
    public static class InMemoryTracing
    {
        private static readonly object s_lock = new object();
        private static readonly LinkedList<KeyValuePair<Obrotro.Diagnostics.TraceModule, ICdfTraceRecord>> s_records = new LinkedList<KeyValuePair<Obrotro.Diagnostics.TraceModule, ICdfTraceRecord>>();

        public static int Capacity { get; set; } = 1000;

        internal static void Add(Obrotro.Diagnostics.TraceModule module, ICdfTraceRecord record)
        {
            lock (s_lock)
            {
                s_records.AddLast(new KeyValuePair<Obrotro.Diagnostics.TraceModule, ICdfTraceRecord>(module, record));
                while (s_records.Count > Math.Max(Capacity, 0))
                {
                    s_records.RemoveFirst();
                }
            }
        }

        /// <summary>Writes every kept record.</summary>
        public static void Flush()
        {
            Flush((int)TraceLevel.Verbose);
        }

        public static void Flush(TraceLevel level, string moduleName)
        {
            Flush((int)level, moduleName);
        }

        /// <summary>
        /// Writes, in order, the kept records at or below level (of the named module, or of all when
        /// null) and lets them go; the others stay kept.
        /// </summary>
        public static void Flush(int level, string moduleName = null)
        {
            var toWrite = new List<KeyValuePair<Obrotro.Diagnostics.TraceModule, ICdfTraceRecord>>();
            lock (s_lock)
            {
                var node = s_records.First;
                while (node != null)
                {
                    var next = node.Next;
                    if (node.Value.Value.Level <= level && (moduleName == null || node.Value.Key.Name == moduleName))
                    {
                        toWrite.Add(node.Value);
                        s_records.Remove(node);
                    }
                    node = next;
                }
            }
            foreach (var kvp in toWrite)
            {
                kvp.Key.WriteToProvider(kvp.Value);
            }
        }
    }
}
