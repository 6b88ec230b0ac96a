/*
 * Flattens an Activity into key/value pairs and, optionally, into one comma-separated text line.
 * ActivityLoggingHelper.CollectActivityProperties walks the activity and hands each pair to a
 * caller-supplied action. The dictionary overload and ActivityLoggingCdfHelper.AppendActivity are
 * two such callers. Two flags widen the output in steps: with both off only the ids and the
 * transaction id are emitted, structuredLogging adds the span name, and fullActivityCapture adds
 * kind, thread, flags, times, tags, baggage, links and events.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Linq;
using Obrotro.Xaxd.Utils;

namespace Obrotro.Xaxd.DistributedTracing
{
    /// <summary>
    /// Writes activity properties as comma-separated key=value text, quoting values that contain
    /// space, quote, comma or '='.
    /// </summary>
    public static class ActivityLoggingCdfHelper
    {
        private const char Separator = ',';

        /// <summary>
        /// When a key or value contains any of these characters it is wrapped in quotes, so the
        /// characters are not read as delimiters between pairs or between key and value.
        /// </summary>
        private static readonly char[] UnsafeCharsInProperty = new[] {' ', '"', '=', Separator};
        
        public static void AppendActivity(this StringBuilder sb, Activity activity, bool structuredLogging, bool fullActivityCapture)
        {
            // The length is recorded up front so the trailing separator is removed only when at
            // least one pair was actually appended.
            var initialLength = sb.Length;
            ActivityLoggingHelper.CollectActivityProperties((key, value) =>
            {
                sb.AppendKvp(key, value).Append(Separator);
            }, activity, structuredLogging, fullActivityCapture);

            // remove trailing separator
            if (sb.Length != initialLength)
            {
                // Every pair is followed by a separator, so the last one is dropped:
                // "TraceId=ab,SpanId=cd," becomes "TraceId=ab,SpanId=cd".
                sb.Remove(sb.Length - 1, 1);
            }
        }
        
        public static StringBuilder AppendKvp(this StringBuilder sb, string key, object value)
        {
            // A null value writes the bare key with no '='. Other values are converted by
            // ObjectToStandardizedStringConvertor and escaped the same way as the key, so key
            // span.name with value GET /a becomes span.name="GET /a".
            return value == null ? sb.AppendEscapedPropertyString(key) : sb.AppendEscapedPropertyString(key).Append('=').AppendEscapedPropertyString(ObjectToStandardizedStringConvertor.ConvertObject(value));
        }

        private static StringBuilder AppendEscapedPropertyString(this StringBuilder sb, string value)
        {
            // Text with no unsafe character is written unchanged. Otherwise each quote gets a
            // backslash in front and the whole text is quoted, so a"b is written as "a\"b".
            return value.IndexOfAny(UnsafeCharsInProperty) == -1
                ? sb.Append(value)
                : sb.Append('"').Append(value.Replace("\"","\\\"")).Append('"');
        }
    }
    
    public static class ActivityLoggingHelper
    {
        public static void CollectActivityProperties(IDictionary<string, object> dictionary, Activity activity, bool structuredLogging, bool fullActivityCapture)
        {
            // Indexer assignment means a later key overwrites an earlier one, so a tag named
            // TraceId replaces the built-in entry.
            CollectActivityProperties((key, value) => dictionary[key] = value, activity, structuredLogging,
                fullActivityCapture);
        }

        public static void CollectActivityProperties(Action<string, object> addAction, Activity activity, bool structuredLogging, bool fullActivityCapture)
        {
            addAction("TraceId", activity.TraceId.ToHexString());
            addAction("SpanId", activity.SpanId.ToHexString());
            // With a default parent span id, ParentId is still emitted when either flag is set, so
            // only the minimal form leaves it out.
            if (activity.ParentSpanId != default)
            {
                addAction("ParentId", activity.ParentSpanId.ToHexString());
            }
            else if (fullActivityCapture || structuredLogging)
            {
                addAction("ParentId", activity.ParentSpanId.ToHexString());
            }

            // This may create and attach a ObrotroTraceState on the activity as a side effect.
            addAction("TransactionId", activity.TransactionId());

            // The minimal form ends here with TraceId, SpanId, an optional ParentId and
            // TransactionId.
            if (!fullActivityCapture && !structuredLogging)
            {
                return;
            }

            addAction("span.name", activity.DisplayName);

            // structuredLogging alone stops after span.name.
            if (!fullActivityCapture)
            {
                return;
            }
            
            addAction("span.kind", activity.Kind);
            
            var thread = Thread.CurrentThread;
            addAction("thread.id", thread.ManagedThreadId);
            if (!string.IsNullOrEmpty(thread.Name))
            {
                addAction("thread.name", thread.Name);
            }

            addAction("TraceFlags", activity.ActivityTraceFlags);
            addAction("span.starttime", activity.StartTimeUtc.ToString("O", CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(activity.TraceStateString))
            {
                addAction("TraceState", activity.TraceStateString);
            }

            // A zero duration is skipped, which leaves span.duration out for an activity that has
            // not been stopped yet.
            if (activity.Duration != TimeSpan.Zero)
            {
                addAction("span.duration", activity.Duration.ToString("c", CultureInfo.InvariantCulture));
            }

            // Tags and baggage are added under their own keys with no prefix, so they can collide
            // with the built-in keys.
            AddTags(addAction, activity.TagObjects);
            AddTags(addAction, activity.Baggage);

            var linksIndex = 0;
            foreach (var link in activity.Links)
            {
                // Links and events are numbered from zero in enumeration order, so the second
                // link's tags are written as span.link.1.tags.<key>.
                var prefix = $"span.link.{linksIndex}.";
                addAction(prefix + "SpanId", link.Context.SpanId);
                addAction(prefix + "TraceId", link.Context.TraceId);
                AddTagsWithPrefix(addAction, link.Tags, prefix + "tags.");
                linksIndex++;
            }

            var eventsIndex = 0;
            foreach (var evt in activity.Events)
            {
                var prefix = $"span.event.{eventsIndex}.";
                addAction(prefix + "name", evt.Name);
                addAction(prefix + "timestamp", evt.Timestamp);

                AddTagsWithPrefix(addAction, evt.Tags, prefix + "tags.");

                eventsIndex++;
            }
        }

        private static void AddTags(Action<string, object> addAction, IEnumerable<KeyValuePair<string, object>> tags)
        {
            if (tags == null)
            {
                return;
            }

            foreach (var tag in tags)
            {
                addAction(tag.Key, tag.Value);
            }
        }
        
        private static void AddTagsWithPrefix(Action<string, object> addAction, IEnumerable<KeyValuePair<string, object>> tags, string tagPrefix)
        {
            if (tags == null)
            {
                return;
            }

            foreach (var tag in tags)
            {
                addAction(tagPrefix + tag.Key, tag.Value);
            }
        }

        /// <summary>
        /// This overload takes baggage's string-valued pairs, which do not match the object-valued
        /// tag overload.
        /// </summary>
        private static void AddTags(Action<string, object> addAction, IEnumerable<KeyValuePair<string, string>> tags)
        {
            if (tags == null)
            {
                return;
            }

            foreach (var tag in tags)
            {
                addAction(tag.Key, tag.Value);
            }
        }
    }
}
