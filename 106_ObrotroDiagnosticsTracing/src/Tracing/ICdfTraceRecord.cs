/*
 * Defines what a trace record exposes, the one-method handler that capture sessions pass records
 * to, and CdfTraceRecord, a record whose values are fixed at construction except TraceNumber.
 * Capture sessions and senders read records only through the interface, so any implementation can
 * reach them. The copy constructor and Clone build a fresh CdfTraceRecord from those interface
 * values.
 */
using System;

namespace Obrotro.Diagnostics.Tracing
{
    /// <summary>
    /// One trace record as trace modules write it and capture sessions hand it on.
    /// Level is a System.Diagnostics.TraceLevel number (1 = Error ... 4 = Verbose).
    /// </summary>
    public interface ICdfTraceRecord
    {
        /// <summary>
        /// TraceNumber is the only settable member, so a record can be renumbered after it is built
        /// while its other values stay as constructed.
        /// </summary>
        long TraceNumber { get; set; }
        CdfClass Class { get; }
        int Level { get; }
        int SessionId { get; }
        int ProcessId { get; }
        int ThreadId { get; }
        int Cpu { get; }
        DateTime Time { get; }
        string ModuleName { get; }
        string Message { get; }
        string Method { get; }
        string File { get; }
        int Line { get; }
        string Comment { get; }
        /// <summary>The key/value metadata of Comment.</summary>
        TraceContextMetadata Metadata { get; }
        /// <summary>
        /// In CdfTraceRecord this builds a new record through the copy constructor, so the copy is
        /// a CdfTraceRecord even when the source is a derived type.
        /// </summary>
        ICdfTraceRecord Clone();
    }

    /// <summary>
    /// Receives the records of a capture session.
    /// </summary>
    public interface ICdfCaptureTraceRecordHandler
    {
        void OnHandleRecord(ICdfTraceRecord traceRecord);
    }

    public class CdfTraceRecord : ICdfTraceRecord
    {
        public CdfTraceRecord(long traceNumber, DateTime time, int sessionId, int processId, int threadId, int cpu,
            string moduleName, CdfClass cdfClass, int level, string message, string @method, string file, int line, string comment)
        {
            TraceNumber = traceNumber;
            Time = time;
            SessionId = sessionId;
            ProcessId = processId;
            ThreadId = threadId;
            Cpu = cpu;
            ModuleName = moduleName;
            Class = cdfClass;
            Level = level;
            Message = message;
            Method = @method;
            File = file;
            Line = line;
            Comment = comment;
        }

        /// <summary>
        /// Copies every value through the interface, so any ICdfTraceRecord works as a source; the
        /// parsed Metadata is not carried over and is read again from Comment on first use.
        /// </summary>
        public CdfTraceRecord(ICdfTraceRecord other)
            : this(other.TraceNumber, other.Time, other.SessionId, other.ProcessId, other.ThreadId, other.Cpu,
                other.ModuleName, other.Class, other.Level, other.Message, other.Method, other.File, other.Line, other.Comment)
        {
        }

        public long TraceNumber { get; set; }
        public CdfClass Class { get; }
        public int Level { get; }
        public int SessionId { get; }
        public int ProcessId { get; }
        public int ThreadId { get; }
        public int Cpu { get; }
        public DateTime Time { get; }
        public string ModuleName { get; }
        public string Message { get; }
        public string Method { get; }
        public string File { get; }
        public int Line { get; }
        public string Comment { get; }

        private TraceContextMetadata _metadata;

        /// <summary>Read from Comment on first use; each record, and so each copy, has its own.</summary>
        public TraceContextMetadata Metadata
        {
            // A null Comment is parsed as an empty string; the parsed result is cached in
            // _metadata, so later reads return the same object.
            get { return _metadata ?? (_metadata = new TraceContextMetadata(Comment ?? String.Empty, shouldEscape: false)); }
        }

        public ICdfTraceRecord Clone()
        {
            return new CdfTraceRecord(this);
        }
    }
}
