/*
 * Turns raw events from one ETW provider into CDF trace records whose fields hold comma-separated
 * text. Dispatch reads the UTF-16 payload and takes a container name from it. It then skips a
 * fixed prefix and parses the rest as one CSV line into a reused field array. It converts the
 * numeric, time and class fields into typed members and then raises the callback registered
 * through Target. The ICdfTraceRecord members read that shared state afterwards, so a consumer
 * that keeps a record past the callback must Clone it before the next Dispatch overwrites it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    internal sealed class DockerTraceEvent : TraceEvent, ICdfTraceRecord
    {
        /// <summary>
        /// Identity that the base constructor registers, with event ID and opcode both zero.
        /// </summary>
        public static readonly Guid ProviderGuid = new Guid("a3693192-9ed6-46d2-a981-f8226c8363bd");
        public const string ProviderName = "DockerEtw";
        public const int DockerOpcode = 0;
        public const int DockerEventId = 0;

        /// <summary>
        /// Holds the CSV columns by position, 14 slots reused on every event: 1 cpu, 2 time, 3
        /// thread, 4 process, 5 session, 6 module, 7 file, 8 line, 9 method, 10 level, 11 class, 12
        /// message, 13 comment or metadata.
        /// </summary>
        private readonly string[] _fields;
        private readonly StringBuilder _sb;
        private long _traceNumber;
        private DateTime _time;
        private int _sessionId;
        private int _processId;
        private int _threadId;
        private int _cpu;
        private CdfClass _class;
        private int _level;
        private int _line;
        private TraceContextMetadata _metadata;
        /// <summary>
        /// When non-null, each raw payload is written as one text line before it is parsed.
        /// </summary>
        private readonly TextProvider _dumpWriter;

        /// <summary>
        /// The action becomes the single subscriber that Dispatch invokes after a successful parse;
        /// _fields and _sb are allocated once and reused across events.
        /// </summary>
        internal DockerTraceEvent(Action<DockerTraceEvent> action)
            : base(DockerEventId, 0, null, Guid.Empty, DockerOpcode, null, ProviderGuid, ProviderName)
        {
            Action = action;
            _fields = new string[14];
            _sb = new StringBuilder();
        }
        #region ICdfTraceRecord
        long ICdfTraceRecord.TraceNumber
        {
            get { return _traceNumber; }
            set { _traceNumber = value; }
        }
        CdfClass ICdfTraceRecord.Class { get { return _class; } }
        /// <summary>
        /// Maps each CDF class to a fixed category pair (for example Entry gives Warning and Exit
        /// gives Metrics); any other class value gives None.
        /// </summary>
        public TraceCategoryIds Category
        {
            get
            {
                switch (_class)
                {
                    case CdfClass.Error:
                        return TraceCategoryIds.Error;
                    case CdfClass.System:
                        return TraceCategoryIds.Verbose;
                    case CdfClass.Perf:
                        return TraceCategoryIds.Info;
                    case CdfClass.Memory:
                        return TraceCategoryIds.Debug;
                    case CdfClass.Entry:
                        return TraceCategoryIds.Warning;
                    case CdfClass.Exit:
                        return TraceCategoryIds.Metrics;
                    default:
                        return TraceCategoryIds.None;
                }
            }
        }
        int ICdfTraceRecord.Level { get { return _level; } }
        int ICdfTraceRecord.SessionId { get { return _sessionId; } }
        int ICdfTraceRecord.ProcessId { get { return _processId; } }
        int ICdfTraceRecord.ThreadId { get { return _threadId; } }
        int ICdfTraceRecord.Cpu { get { return _cpu;} }
        DateTime ICdfTraceRecord.Time { get { return _time; } }
        string ICdfTraceRecord.ModuleName { get { return _fields[6];} }
        string ICdfTraceRecord.Message { get { return _fields[12];} }
        string ICdfTraceRecord.Method { get { return _fields[9];} }
        string ICdfTraceRecord.File { get { return _fields[7];} }
        int ICdfTraceRecord.Line { get { return _line;} }
        string ICdfTraceRecord.Comment { get { return _fields[13];} }
        public bool HasMetadata { get { return _fields[13] != null; } }
        public TraceContextMetadata Metadata { get { return _metadata; } }        
        /// <summary>
        /// Copies the current field values into a separate record, because the next Dispatch
        /// overwrites _fields and the parsed members in place.
        /// </summary>
        ICdfTraceRecord ICdfTraceRecord.Clone()
        {
            return new CdfTraceRecord(
                _traceNumber,
                _time,
                _sessionId,
                _processId,
                _threadId,
                _cpu,
                _fields[6],
                _class,
                _level,
                _fields[12],
                _fields[9],
                _fields[7],
                _line,
                _fields[13]);
        }
        #endregion //ICdfTraceRecord
                
        public override string FormattedMessage { get { return _fields[12]; } }

        event Action<DockerTraceEvent> Action;
        /// <summary>
        /// The base type stores and reads the callback through this property, so setting it
        /// replaces the Action delegate that Dispatch calls.
        /// </summary>
        protected override Delegate Target
        {
            get { return Action; }
            set { Action = (Action<DockerTraceEvent>)value; }
        }
        public override string GetFormattedMessage(IFormatProvider formatProvider)
        {
            return _fields[12];
        }
        public override string[] PayloadNames { get { return payloadNames; } }
        /// <summary>
        /// Indexes straight into the CSV columns, so valid indexes are 0 to 13.
        /// </summary>
        public override object PayloadValue(int index)
        {
            return _fields[index];
        }
        /// <summary>
        /// Parses one event payload; on any exception it logs the error, the raw text and every
        /// field, and raises no callback.
        /// </summary>
        protected unsafe override void Dispatch()
        {
            char* pRecordBase = (char*)DataStart;
            int eventDataLength = this.EventDataLength;
            // The payload is UTF-16, so the byte length is halved to get a char count, for example
            // 400 bytes give 200 chars.
            int eventDataLengthChars = eventDataLength / 2;
            try
            {
                if (_dumpWriter != null)
                {
                    _dumpWriter.WriteTextLine(new string(pRecordBase, 0, eventDataLengthChars));
                }

                // The container name starts at char 16; the scan stops at the first comma, and the
                // outer loop always ends after that comma is handled.
                for (int index = 16; index < eventDataLengthChars; ++index)
                {
                    if (pRecordBase[index] == ',')
                    {
                        // For example, a comma at char 30 gives a 14-char name made of chars 16 to
                        // 29.
                        string containerName = new string(pRecordBase, 16, index - 16);
                        int ncolon;
                        // Advances index until just past the seventh colon; with fewer than seven
                        // colons index reaches the end, which makes n non-positive below.
                        for (ncolon = 0; index < eventDataLengthChars && ncolon < 7; ++index)
                        {
                            if (pRecordBase[index] == ':')
                            {
                                ++ncolon;
                            }
                        }
                        index += 1;
                        // Byte count from index to the end, minus one char; for example a seventh
                        // colon at char 80 gives index 82, and a 400-byte payload gives n = 400 -
                        // 2*83 = 234.
                        int n = eventDataLength - 2 * (index + 1);
                        if (n <= 0)
                        {
                            break;
                        }
                        // Wraps the remaining payload bytes without copying them and decodes them
                        // as UTF-16 for the CSV parser; the final false argument leaves the
                        // underlying stream to be closed by the reader.
                        using (StreamReader reader = new StreamReader(
                            new UnmanagedMemoryStream((byte*)(pRecordBase+index), n), Encoding.Unicode, true, n, false))
                        {
                            // Fields are converted and the callback raised only when at least 12
                            // columns were parsed.
                            if (CdfCapture.ParseCsvLine(reader, _fields, _sb) >= 12)
                            {
                                // A failed TryParse still writes 0 to its output member, so an
                                // unparsable column becomes 0 and does not keep the previous
                                // event's value.
                                int.TryParse(_fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out _cpu);
                                // The time must match this exact format, for example 2020/01/02
                                // 03:04:05.12345; otherwise it becomes DateTime.MinValue.
                                DateTime.TryParseExact(_fields[2], "yyyy/MM/dd HH:mm:ss.fffff", CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out _time);
                                int.TryParse(_fields[3], NumberStyles.None, CultureInfo.InvariantCulture, out _threadId);
                                int.TryParse(_fields[4], NumberStyles.None, CultureInfo.InvariantCulture, out _processId);
                                int.TryParse(_fields[5], NumberStyles.None, CultureInfo.InvariantCulture, out _sessionId);
                                int.TryParse(_fields[8], NumberStyles.None, CultureInfo.InvariantCulture, out _line);
                                int.TryParse(_fields[10], NumberStyles.None, CultureInfo.InvariantCulture, out _level);
                                int classValue;
                                // Accepts either an enum member name or a plain number in the
                                // class column.
                                if (!Enum.TryParse(_fields[11], out _class)
                                    && int.TryParse(_fields[11], NumberStyles.None, CultureInfo.InvariantCulture, out classValue))
                                {
                                    _class = (CdfClass)classValue;
                                }
                                unsafe
                                {
                                    fixed (char* pBase = _fields[12])
                                    {
                                        for (int i = _fields[12].Length - 1; i >= 0; --i)
                                        {
                                            if ('\u0003' == *(pBase + i))
                                            {
                                                *(pBase + i) = '\n';
                                            }
                                        }
                                    }
                                }
                                // A non-empty column 13 is parsed into metadata, and the container
                                // name is then prepended so that Comment carries both.
                                string extra = _fields[13];
                                if (extra.Length > 0)
                                {
                                    _metadata = new TraceContextMetadata(extra);
                                    _fields[13] = "ContainerName=" + containerName + ", " + _fields[13];
                                }
                                else
                                {
                                    _metadata = new TraceContextMetadata();
                                    _fields[13] = "ContainerName=" + containerName;
                                }
                                // Passes this same instance to the subscriber, so the record is
                                // valid only until the next Dispatch.
                                Action(this);
                            }
                            // Only the first comma is used; once it is handled, the outer scan
                            // stops whether or not parsing succeeded.
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                try
                {
                    // Logging is wrapped so that a failure while reporting the error cannot escape
                    // Dispatch.
                    Log.Default.TraceError("DockerTraceEvent.Dispatch - Error: {0}", ex);
                    Log.Default.TraceVerbose(new string(pRecordBase, 0, eventDataLengthChars));
                    Log.Default.TraceVerbose("{\n   " + String.Join(",\n   ", 
                        System.Linq.Enumerable.Select(_fields, (f, i) => string.Format("[{0}] = \"{1}\"", i, f))) + "\n}");
                    InMemoryTracing.Flush();
                }
                catch
                {
                    // ignore any failures
                }
            }
        }

        /// <summary>
        /// A log file provider that writes raw payload lines to files with a .txt extension.
        /// </summary>
        private class TextProvider : LogFileProvider
        {            
            /// <summary>
            /// Passes a factory for this subclass to the base Create; any option left null keeps
            /// the base default.
            /// </summary>
            public static TextProvider Create(string name, string baseFileName = null, bool? appendMode = null, int? sizeLimit = null,
                int? trailCount = null, bool? processSafe = null)
            {
                return LogFileProvider.Create(() => new TextProvider(name),
                                                                name, baseFileName, appendMode, sizeLimit, trailCount, processSafe, null);
            }
            public TextProvider(string name) : base(name) { }

            public void WriteTextLine(string line)
            {
                base.WriteFile(line + "\n");
            }

            protected override string DefaultFileExtension { get { return ".txt"; } }
        }
    }
}
