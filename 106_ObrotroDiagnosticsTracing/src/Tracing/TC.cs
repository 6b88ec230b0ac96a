using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// Trace context: where a record comes from (caller, file, line), the caller's correlation
    /// string (tcms) and key/value metadata. The metadata and tcms become the record's Comment.
    /// Collection-initializer form: new TC(tcms) { { "Key", value }, { "*Event" } }.
    /// </summary>
    public sealed class TC : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _metadata = new List<KeyValuePair<string, string>>();
        private readonly bool _shouldEscape = true;

        public TC([CallerLineNumber] int line = 0, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
        {
            Line = line;
            Method = method;
            File = file;
        }

        public TC(string tcms, [CallerLineNumber] int line = 0, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
            : this(line, method, file)
        {
            Tcms = tcms;
        }

        /// <summary>With shouldEscape false, metadata values are put into the comment as they are.</summary>
        public TC(bool shouldEscape, [CallerLineNumber] int line = 0, [CallerMemberName] string method = null, [CallerFilePath] string file = null)
            : this(line, method, file)
        {
            _shouldEscape = shouldEscape;
        }

        public string Tcms { get; }
        public int Line { get; }
        public string Method { get; }
        public string File { get; }

        /// <summary>A key with no value, such as the "*Event" tag.</summary>
        public TC Add(string key)
        {
            _metadata.Add(new KeyValuePair<string, string>(key, null));
            return this;
        }

        public TC Add(string key, object value)
        {
            _metadata.Add(new KeyValuePair<string, string>(key, value?.ToString()));
            return this;
        }

        /// <summary>tcms followed by "Key"="Value" pairs, comma separated.</summary>
        public string Comment
        {
            get
            {
                var sb = new StringBuilder(Tcms ?? String.Empty);
                foreach (var kvp in _metadata)
                {
                    if (sb.Length > 0) sb.Append(',');
                    sb.Append('"').Append(Escape(kvp.Key)).Append('"');
                    if (kvp.Value != null)
                    {
                        sb.Append("=\"").Append(Escape(kvp.Value)).Append('"');
                    }
                }
                return sb.ToString();
            }
        }

        private string Escape(string text)
        {
            return _shouldEscape ? text.Replace("\\", "\\\\").Replace("\"", "\\\"") : text;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _metadata.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
