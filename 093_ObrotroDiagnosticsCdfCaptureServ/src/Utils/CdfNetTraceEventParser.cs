/*
 * Decodes CDF records that arrive as ETW events from the CdfNet provider into objects that expose
 * ICdfTraceRecord. Each subscription to CdfNetTraceEventParser.CdfRecord registers a
 * CdfNetTraceEvent template with the TraceEvent source. When the source delivers a matching event,
 * Dispatch reads the raw payload into fields and then invokes the subscriber with that same
 * object. Consumers read values through the interface, and Clone copies them into a standalone
 * CdfTraceRecord.
 */
using System;
using System.Globalization;
using Microsoft.Diagnostics.Tracing;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    internal sealed class CdfNetTraceEventParser : TraceEventParser
    {
        public CdfNetTraceEventParser(TraceEventSource source)
            : base(source,
            false
        )
        {
        }

        public event Action<CdfNetTraceEvent> CdfRecord
        {
            add
            {
                // Every add creates a separate template that wraps the handler; remove unregisters
                // by handler, event id 255 and the provider GUID.
                source.RegisterEventTemplate(new CdfNetTraceEvent(value));
            }
            remove
            {
                source.UnregisterEventTemplate(value, CdfNetTraceEvent.CdfEventId, CdfNetTraceEvent.ProviderGuid);
            }
        }

        /// <summary>
        /// Left empty, so the parser announces no templates through enumeration; events are decoded
        /// only for handlers attached through CdfRecord.
        /// </summary>
        protected override void EnumerateTemplates(Func<string, string, EventFilterResponse> eventsToObserve, Action<TraceEvent> callback)
        {
        }

        protected override string GetProviderName()
        {
            return CdfNetTraceEvent.ProviderName;
        }
    }

    internal sealed class CdfNetTraceEvent : TraceEvent, ICdfTraceRecord
    {
        // CdfNet - TraceEventProvider
        public const string ProviderName = "CdfNet";
        public static readonly Guid ProviderGuid = new Guid("1c7af7a9-d188-4604-a430-9c378087ca5d");
        /// <summary>
        /// The opcode and event id share 255, and the constructor also uses its invariant decimal
        /// text "255" as the opcode name.
        /// </summary>
        public const int CdfOpcode = CdfEventId;
        public const int CdfEventId = 0xff;

        /// <summary>
        /// These fields are overwritten by each Dispatch and describe only the event currently
        /// being delivered.
        /// </summary>
        private long _traceNumber;
        private int _sessionId;
        private string _moduleName;
        private CdfClass _class;
        private int _level;
        private string _message;
        private string _method;
        private string _file;
        private int _line;
        private string _comment;

        internal CdfNetTraceEvent(Action<CdfNetTraceEvent> action)
            : base(
            CdfEventId,
            1,
            null,
            Guid.Empty,
            CdfOpcode,
            CdfEventId.ToString(CultureInfo.InvariantCulture),
            ProviderGuid,
            ProviderName
        )
        {
            Action = action;
        }

        /// <summary>
        /// Target lets the TraceEvent machinery read and replace the handler stored in Action;
        /// Dispatch calls it after decoding.
        /// </summary>
        protected override Delegate Target { get => Action; set => Action = (Action<CdfNetTraceEvent>)value; }
        private event Action<CdfNetTraceEvent> Action;

        #region ICdfTraceRecord
        long ICdfTraceRecord.TraceNumber { get => _traceNumber; set => _traceNumber = value; }
        CdfClass ICdfTraceRecord.Class => _class;

        /// <summary>
        /// EventLog maps to Support, and any class not listed, including unknown values, maps to
        /// Ignore.
        /// </summary>
        public TraceCategoryIds Category
        {
            get
            {
                switch (_class)
                {
                    case CdfClass.Exception: return TraceCategoryIds.Exception;
                    case CdfClass.Assert: return TraceCategoryIds.Assert;
                    case CdfClass.Error: return TraceCategoryIds.Error;
                    case CdfClass.Warning: return TraceCategoryIds.Warning;
                    case CdfClass.EventLog: return TraceCategoryIds.Support;
                    case CdfClass.Debug: return TraceCategoryIds.Debug;
                    default: return TraceCategoryIds.Ignore;
                }
            }
        }
        int ICdfTraceRecord.Level => _level;
        int ICdfTraceRecord.SessionId => _sessionId;
        int ICdfTraceRecord.ProcessId => ProcessID;
        int ICdfTraceRecord.ThreadId => ThreadID;
        int ICdfTraceRecord.Cpu => ProcessorNumber;
        DateTime ICdfTraceRecord.Time => TimeStamp;
        string ICdfTraceRecord.ModuleName => _moduleName;
        string ICdfTraceRecord.Message => _message;
        string ICdfTraceRecord.Method => _method;
        string ICdfTraceRecord.File => _file;
        int ICdfTraceRecord.Line => _line;
        string ICdfTraceRecord.Comment => _comment;

        /// <summary>
        /// True whenever a metadata comment was parsed, even an empty one.
        /// </summary>
        public bool HasMetadata => (_comment != null);

        private TraceContextMetadata _metadata = new TraceContextMetadata();
        public TraceContextMetadata Metadata
        {
            get
            {
                // On the lazy path, CompareExchange stores a new instance only if the field is
                // still null, so concurrent first readers share one instance.
                if (_metadata != null) return _metadata;
                if (String.IsNullOrEmpty(_comment)) return (_metadata = new TraceContextMetadata());
                else return (System.Threading.Interlocked.CompareExchange(ref _metadata, new TraceContextMetadata(_comment, shouldEscape: false), (TraceContextMetadata)null) ?? _metadata);
            }
        }

        /// <summary>
        /// Copies the current fields plus the header's timestamp, process, thread and CPU, so a
        /// record can be kept after the next Dispatch overwrites this object.
        /// </summary>
        ICdfTraceRecord ICdfTraceRecord.Clone() => new CdfTraceRecord(
            traceNumber: _traceNumber,
            time: TimeStamp,
            sessionId: _sessionId,
            processId: ProcessID,
            threadId: ThreadID,
            cpu: ProcessorNumber,
            moduleName: _moduleName,
            cdfClass: _class,
            level: _level,
            message: _message,
            @method: _method,
            file: _file,
            line: _line,
            comment: _comment
        );

        #endregion

        public override string FormattedMessage { get => _message; }

        public override string GetFormattedMessage(IFormatProvider formatProvider)
        {
            return _message;
        }

        /// <summary>
        /// PayloadValue returns null for any index, so decoded data is reachable only through
        /// FormattedMessage and the ICdfTraceRecord members.
        /// </summary>
        public override string[] PayloadNames { get => payloadNames; }

        public override object PayloadValue(int index)
        {
            return null;
        }

        protected override unsafe void Dispatch()
        {
            try
            {
                // Worked layout: session id takes 2 bytes, module name "Ab" takes (2+1)*2 = 6
                // bytes, then class and level take 4 bytes each, so the message starts at offset
                // 16.
                byte* ptr = (byte*)DataStart;

                // CdfNet - TraceEventProvider message data format for CDF record
                _sessionId = *(short*)ptr; ptr += sizeof(Int16);
                _moduleName = new string((char*)ptr); ptr += (_moduleName.Length + 1) * sizeof(char);
                var cdfClassInt = *(int*)ptr; _class = (CdfClass)cdfClassInt; ptr += sizeof(Int32);
                _level = *(int*)ptr; ptr += sizeof(Int32);
                _message = new string((char*)ptr); var messageDataLength = (_message.Length + 1) * sizeof(char);

                // CdfNet - TraceEventProvider message data optional metadata: trace comment, unescaped method name, file name, line number
                // CdfNet - UTF-16 fields separated by UTF-16LE '\0', ending with UTF-16LE '\0' '\0'
                var metadataDataLength = EventDataLength - (int)((ptr - (byte*)DataStart) / sizeof(byte));
                // metadataDataLength counts the bytes from the message start to the event end. For
                // message "Hi", messageDataLength is 6: with 6 bytes left there is no metadata and
                // the fields reset, while with 20 left the 14 remaining bytes are 7 chars, passed
                // as 6 so the final terminator is dropped.
                if (metadataDataLength <= messageDataLength)
                {
                    _method = null;
                    _file = null;
                    _line = 0;
                    _comment = null;
                    _metadata = new TraceContextMetadata();
                }
                else
                {
                    ptr += messageDataLength;
                    var metadataParser = new CommentMetadataParser();
                    metadataParser.Parse((char*)ptr, numberOfCharacters: ((metadataDataLength - messageDataLength)/ sizeof(char)) - 1);
                    _method = metadataParser.Method;
                    _file = metadataParser.File;
                    // A null Line gives 0, and a value that cannot convert throws into the catch
                    // below, so the handler is not called for that event.
                    _line = Convert.ToInt32(metadataParser.Line, CultureInfo.InvariantCulture);
                    _comment = metadataParser.Comment;
                    _metadata = String.IsNullOrEmpty(_comment) ? new TraceContextMetadata() : new TraceContextMetadata(_comment, shouldEscape: false);
                }

                // The handler runs only after every field is set; an exception thrown by the
                // handler is caught by the same block below.
                Action(this);
            }
            catch (Exception ex)
            {
                // Avoid throw past ETW callback, instead trace error message to in-memory ring
                try
                {
                    Tracing.Log.Default.TraceError(new TC(241, "Dispatch", "C:\\tc\\work\\b04f2232c79479fb\\Cloud\\CdfCaptureService\\Components\\CdfCaptureService\\Utils\\CdfNetTraceEventParser.cs"),
                        "CdfNetTraceEvent.Dispatch - Error: {0}", ex);
                    // Flush in-memory ring to file to preserve data
                    InMemoryTracing.Flush(2, null);
                }
                catch
                {
                    // Suppress further errors
                }
            }
        }
    }
}
