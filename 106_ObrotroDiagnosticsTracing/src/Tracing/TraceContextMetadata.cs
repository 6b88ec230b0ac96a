using System;
using System.Collections.Generic;
using System.Text;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>Hands out the key/value dictionary behind a metadata object, for changing it in place.</summary>
    public interface IHaveMetadataDictionary
    {
        IDictionary<string, string> GetDictionary();
    }

    /// <summary>
    /// The key/value metadata of a record's Comment as TC writes it: the tcms, then "Key"="Value"
    /// or "Key" pairs, comma separated. With shouldEscape, \\ and \" in keys and values are undone.
    /// </summary>
    public sealed class TraceContextMetadata : IHaveMetadataDictionary
    {
        private readonly Dictionary<string, string> _metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TraceContextMetadata()
        {
        }

        public TraceContextMetadata(string comment, bool shouldEscape = true)
        {
            var fields = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < comment.Length; i++)
            {
                char c = comment[i];
                if (quoted && shouldEscape && c == '\\' && i + 1 < comment.Length)
                {
                    sb.Append(comment[++i]);
                    continue;
                }
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(sb.ToString());
                    sb.Clear();
                    continue;
                }
                sb.Append(c);
            }
            fields.Add(sb.ToString());
            foreach (var field in fields)
            {
                if (!field.StartsWith("\"", StringComparison.Ordinal))
                {
                    if (Tcms == null && field.Length != 0) Tcms = field;
                    continue;
                }
                int separator = field.IndexOf("\"=\"", StringComparison.Ordinal);
                if (separator < 0)
                {
                    _metadata[field.Trim('"')] = null;
                }
                else
                {
                    _metadata[field.Substring(1, separator - 1)] = field.Substring(separator + 3).TrimEnd('"');
                }
            }
        }

        /// <summary>The caller's correlation string that leads the comment, or null.</summary>
        public string Tcms { get; }

        public int Count
        {
            get { return _metadata.Count; }
        }

        public bool TryGetValue(string key, out string value)
        {
            return _metadata.TryGetValue(key, out value);
        }

        IDictionary<string, string> IHaveMetadataDictionary.GetDictionary()
        {
            return _metadata;
        }
    }
}
