/*
 * Turns trace records into HTTP Event Collector JSON events and forwards them. Send builds one
 * event string per record and queues it under _lock; Flush, called directly or by the auto-flush
 * timer through FlushQuietly, drains the queue and writes it in newline-separated batches, either
 * appended to OutputFile or posted to the collector endpoint. SplunkTrace lets a caller forward a
 * message with a TC's caller details and comment and its own source type. JSON is built by hand:
 * Property pairs a name with text that is already JSON, Json joins pairs into an object, and Quote
 * makes a JSON string literal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>A record made for forwarding only: its metadata is the TC's.</summary>
    public class SplunkTrace : CdfTraceRecord
    {
        /// <summary>
        /// Trace number, session, process, thread and CPU are 0 and the class and level are fixed
        /// at Information and Info; with a null tc, Method, File and Comment are null and Line is
        /// 0.
        /// </summary>
        public SplunkTrace(DateTime time, string moduleName, TC tc, string message)
            : base(0, time, 0, 0, 0, 0, moduleName, CdfClass.Information, (int)System.Diagnostics.TraceLevel.Info, message,
                tc?.Method, tc?.File, tc?.Line ?? 0, tc?.Comment)
        {
        }

        /// <summary>Overrides the sender's SourceType for this record.</summary>
        public string SourceType { get; set; }
    }

    /// <summary>
    /// Forwards records as HTTP Event Collector events: each Send queues one JSON event, and Flush
    /// (also every AutoFlushInterval) posts the queue in batches of at most MaxBatchCharLength
    /// characters to HttpEventCollectorUri with the token, or appends them to OutputFile.
    /// </summary>
    public sealed class SplunkSender : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<string> _events = new List<string>();
        private readonly string _token;
        private readonly Obrotro.Diagnostics.TraceModule _log;
        private Timer _timer;
        private TimeSpan _autoFlushInterval;

        /// <summary>
        /// The GetInstance overloads set either the URI and token or the output file, never both;
        /// Flush writes to the file whenever OutputFile is non-null. Setting AutoFlushInterval here
        /// starts a 10-second timer at construction.
        /// </summary>
        private SplunkSender(string index, string token, Uri uri, string outputFile, Obrotro.Diagnostics.TraceModule log)
        {
            SplunkIndex = index;
            _token = token;
            HttpEventCollectorUri = uri;
            OutputFile = outputFile;
            _log = log;
            AutoFlushInterval = TimeSpan.FromSeconds(10);
        }

        public static SplunkSender GetInstance(string index, string token, Uri httpEventCollectorUri, Obrotro.Diagnostics.TraceModule log)
        {
            return new SplunkSender(index, token, httpEventCollectorUri, null, log);
        }

        /// <param name="append">Appends to an existing file, else starts it anew.</param>
        public static SplunkSender GetInstance(string index, string outputFile, bool append, Obrotro.Diagnostics.TraceModule log)
        {
            // Deleting the file here makes a non-append sender start empty, since Flush only ever
            // appends.
            if (!append && File.Exists(outputFile)) File.Delete(outputFile);
            return new SplunkSender(index, null, null, outputFile, log);
        }

        public string SplunkIndex { get; }
        public Uri HttpEventCollectorUri { get; }
        public string OutputFile { get; }
        public string SourceType { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Limits are in characters and 0 or less turns one off: a longer message is cut, a longer
        /// event is dropped, and a batch ends before it would pass its limit.
        /// </summary>
        public int MaxMessageCharLength { get; set; } = 32 * 1024;
        public int MaxEventCharLength { get; set; } = 64 * 1024;
        public int MaxBatchCharLength { get; set; } = 1024 * 1024;
        /// <summary>Name of an object the record's properties go in, but those in PropertiesWrapperExclude.</summary>
        public string PropertiesWrapper { get; set; }
        public IEnumerable<string> PropertiesWrapperExclude { get; set; } = new string[0];
        public IEnumerable<string> ExcludedProperties { get; set; } = new string[0];
        /// <summary>A message that is a JSON object goes in as that object rather than as a string.</summary>
        public bool EmbedJsonAlways { get; set; }

        public TimeSpan AutoFlushInterval
        {
            get { return _autoFlushInterval; }
            set
            {
                _autoFlushInterval = value;
                _timer?.Dispose();
                // The old timer is disposed before a new one is made; zero or a negative interval
                // leaves no timer, so events wait for an explicit Flush.
                _timer = value > TimeSpan.Zero ? new Timer(_ => FlushQuietly(), null, value, value) : null;
            }
        }

        public void Send(ICdfTraceRecord record)
        {
            // Each value is already JSON: numbers go in raw with invariant culture, strings
            // through Quote, which yields the literal null for a null string.
            var properties = new List<KeyValuePair<string, string>>
            {
                Property("TraceNumber", record.TraceNumber.ToString(CultureInfo.InvariantCulture)),
                Property("ModuleName", Quote(record.ModuleName)),
                Property("Class", Quote(record.Class.ToString())),
                Property("Level", record.Level.ToString(CultureInfo.InvariantCulture)),
                Property("ProcessId", record.ProcessId.ToString(CultureInfo.InvariantCulture)),
                Property("ThreadId", record.ThreadId.ToString(CultureInfo.InvariantCulture)),
                Property("Method", Quote(record.Method)),
                Property("File", Quote(record.File)),
                Property("Line", record.Line.ToString(CultureInfo.InvariantCulture)),
            };
            // Metadata pairs are appended after the fixed properties; a key that matches one above
            // is added again rather than replacing it.
            foreach (var kvp in ((IHaveMetadataDictionary)record.Metadata).GetDictionary())
            {
                properties.Add(Property(kvp.Key, Quote(kvp.Value)));
            }
            var message = record.Message ?? String.Empty;
            // With the default limit of 32768, a 40000-character message keeps its first 32768
            // characters.
            if (MaxMessageCharLength > 0 && message.Length > MaxMessageCharLength) message = message.Substring(0, MaxMessageCharLength);
            var trimmed = message.Trim();
            // Only the first and last characters of the trimmed text decide; with braces there and
            // EmbedJsonAlways set, the trimmed text goes in unquoted, otherwise the untrimmed
            // message is quoted.
            properties.Add(Property("Message", EmbedJsonAlways && trimmed.StartsWith("{") && trimmed.EndsWith("}") ? trimmed : Quote(message)));

            // Exclusion ignores case and applies to fixed, metadata and Message properties alike.
            var excluded = new HashSet<string>(ExcludedProperties ?? new string[0], StringComparer.OrdinalIgnoreCase);
            properties.RemoveAll(p => excluded.Contains(p.Key));
            string body;
            if (String.IsNullOrEmpty(PropertiesWrapper))
            {
                body = Json(properties);
            }
            else
            {
                // Properties named here stay at the top level and the rest become one nested
                // object under the wrapper name, added last; e.g. wrapper props excluding Message
                // gives {"Message":...,"props":{...}}.
                var outside = new HashSet<string>(PropertiesWrapperExclude ?? new string[0], StringComparer.OrdinalIgnoreCase);
                var top = properties.Where(p => outside.Contains(p.Key)).ToList();
                top.Add(Property(PropertiesWrapper, Json(properties.Where(p => !outside.Contains(p.Key)))));
                body = Json(top);
            }

            // Seconds since the Unix epoch in UTC, written with three decimals: 1.5 seconds after
            // the epoch gives 1.500.
            var time = (record.Time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // Fields whose JSON is null, such as an unset Version or SourceType, are left out; a
            // SplunkTrace with no SourceType falls back to the sender's.
            var ev = Json(new[]
            {
                Property("time", time.ToString("0.000", CultureInfo.InvariantCulture)),
                Property("host", Quote(Environment.MachineName)),
                Property("index", Quote(SplunkIndex)),
                Property("sourcetype", Quote((record as SplunkTrace)?.SourceType ?? SourceType)),
                Property("source", Quote(Version)),
                Property("event", body),
            }.Where(p => p.Value != "null"));
            // An event longer than MaxEventCharLength is not queued and nothing reports it.
            if (MaxEventCharLength > 0 && ev.Length > MaxEventCharLength) return;
            lock (_lock)
            {
                _events.Add(ev);
            }
        }

        public void Flush()
        {
            List<string> events;
            lock (_lock)
            {
                // Copying and clearing under the lock lets Send keep queuing while batches are
                // written; events queued meanwhile wait for the next Flush.
                events = new List<string>(_events);
                _events.Clear();
            }
            while (events.Count > 0)
            {
                var batch = new StringBuilder();
                int count = 0;
                // The first event of a batch is always taken even if it alone passes the limit, so
                // each pass removes at least one event. With limit 100 and events of 60 and 50
                // characters, the batch length after the first is 61, and 61 + 50 passes 100, so
                // two batches result.
                while (count < events.Count && (count == 0 || MaxBatchCharLength <= 0 || batch.Length + events[count].Length <= MaxBatchCharLength))
                {
                    batch.Append(events[count++]).Append('\n');
                }
                events.RemoveRange(0, count);
                if (OutputFile != null)
                {
                    // An exception here or in the post ends Flush; the remaining events, already
                    // taken from the queue, are not retried.
                    File.AppendAllText(OutputFile, batch.ToString());
                }
                else
                {
                    using (var client = new HttpClient())
                    using (var content = new StringContent(batch.ToString(), Encoding.UTF8, "application/json"))
                    {
                        // The event path is resolved against HttpEventCollectorUri, so under
                        // System.Uri rules a base without a trailing slash has its last segment
                        // replaced.
                        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Splunk " + _token);
                        // Result blocks until the post completes, and EnsureSuccessStatusCode
                        // throws on a non-success status.
                        client.PostAsync(new Uri(HttpEventCollectorUri, "services/collector/event"), content).Result.EnsureSuccessStatusCode();
                    }
                }
            }
        }

        private void FlushQuietly()
        {
            try
            {
                Flush();
            }
            catch (Exception e)
            {
                // Only the exception message is logged; with a null _log the error is dropped.
                _log?.TraceWarning("SplunkSender.Flush - Error: {0}", e.Message);
            }
        }

        public void Dispose()
        {
            // Only the timer stops; events still queued are sent only by a later explicit Flush.
            _timer?.Dispose();
            _timer = null;
        }

        private static KeyValuePair<string, string> Property(string name, string json)
        {
            return new KeyValuePair<string, string>(name, json);
        }

        private static string Json(IEnumerable<KeyValuePair<string, string>> properties)
        {
            return "{" + String.Join(",", properties.Select(p => Quote(p.Key) + ":" + p.Value)) + "}";
        }

        private static string Quote(string text)
        {
            if (text == null) return "null";
            var sb = new StringBuilder("\"");
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
