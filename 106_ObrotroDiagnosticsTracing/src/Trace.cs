/*
 * Lets callers trace with the Category and SeverityLevel enums here, then turns them into the
 * CdfClass and TraceLevel that the wrapped TraceModule works with. The module is built from a
 * type's [TracingModule] attribute, or handed in directly. Every write goes through
 * TraceModule.Write, which sends the record to the provider or to InMemoryTracing, and also to any
 * capture session. ToTraceLevel and ToCdfClass do the mapping for both writing and IsEnabled.
 */
using System;
using System.Diagnostics;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics
{
    /// <summary>
    /// Writes records under the module named by a TraceModule subclass's [TracingModule] attribute.
    /// </summary>
    public class Trace
    {
        /// <summary>
        /// The bits can be combined, but ToCdfClass looks only at the Error and CodeMarker bits.
        /// </summary>
        [Flags]
        public enum Category
        {
            Application = 0x1,
            Informational = 0x2,
            Error = 0x4,
            Information = 0x8,
            CodeMarker = 0x10,
            API = 0x20,
        }

        /// <summary>Lower is more severe; a sink passing a maximum of Verbose passes every level.</summary>
        public enum SeverityLevel
        {
            Fatal = 1,
            Error = 2,
            Warning = 3,
            Security = 4,
            Information = 5,
            Verbose = 6,
        }

        private readonly TraceModule _module;

        public Trace(Type moduleType)
        {
            // Passing false means only an attribute declared on moduleType itself counts; without
            // one the module is named after the type, and its Guid comes from that name.
            var attributes = moduleType.GetCustomAttributes(typeof(TracingModuleAttribute), false);
            var attribute = attributes.Length != 0 ? (TracingModuleAttribute)attributes[0] : null;
            _module = new TraceModule(attribute?.ModuleName ?? moduleType.Name, attribute?.ModuleGuid, null);
        }

        internal Trace(TraceModule module)
        {
            _module = module;
        }

        internal TraceModule Module
        {
            get { return _module; }
        }

        public bool IsEnabled(Category category, SeverityLevel level)
        {
            // True when either path would take the record. For example, Verbose under a module
            // Level of Info fails the first test, yet a capture session that enabled
            // CdfClass.Verbose at level 4 still makes this true.
            return _module.IsEnabled(ToTraceLevel(level)) || CdfCapture.IsEnabled(_module.Guid, ToCdfClass(category, level), (int)ToTraceLevel(level));
        }

        public void LogTrace(Category category, SeverityLevel level, string message)
        {
            // No IsEnabled check is needed first: Write keeps a record above the module's Level in
            // InMemoryTracing instead of dropping it.
            _module.Write(ToCdfClass(category, level), ToTraceLevel(level), null, message, null);
        }

        public void TraceMsg(string message)
        {
            _module.Write(CdfClass.Information, TraceLevel.Info, null, message, null);
        }

        public void TraceErr(string message)
        {
            _module.Write(CdfClass.Error, TraceLevel.Error, null, message, null);
        }

        public void TraceEntryExit(string message)
        {
            // Written at Verbose, so under the default Level of Info these records reach only
            // memory and capture sessions.
            _module.Write(CdfClass.Entry, TraceLevel.Verbose, null, message, null);
        }

        // The AOLogAlwaysOn* ("always on") records are written whatever the module's level.
        public void AOLogAlwaysOnError(string format, params object[] args) { _module.Write(CdfClass.Error, TraceLevel.Error, null, format, args, true); }
        public void AOLogAlwaysOnFailure(string format, params object[] args) { _module.Write(CdfClass.Exception, TraceLevel.Error, null, format, args, true); }
        public void AOLogAlwaysOnWarning(string format, params object[] args) { _module.Write(CdfClass.Warning, TraceLevel.Warning, null, format, args, true); }
        public void AOLogAlwaysOnInfo(string format, params object[] args) { _module.Write(CdfClass.Information, TraceLevel.Info, null, format, args, true); }
        public void AOLogAlwaysOnStartEnd(string format, params object[] args) { _module.Write(CdfClass.Entry, TraceLevel.Info, null, format, args, true); }

        /// <summary>
        /// Code under an Obrotro.Diagnostics.* namespace that calls Trace.TraceError means the
        /// framework's System.Diagnostics.Trace; this hands it on.
        /// </summary>
        public static void TraceError(string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceError(format, args);
        }

        internal static TraceLevel ToTraceLevel(SeverityLevel level)
        {
            // Six severities fold into three levels. Security, for example, becomes Info, so the
            // default Level writes it; Verbose and any unnamed number fall to Verbose.
            switch (level)
            {
                case SeverityLevel.Fatal:
                case SeverityLevel.Error:
                    return TraceLevel.Error;
                case SeverityLevel.Warning:
                    return TraceLevel.Warning;
                case SeverityLevel.Security:
                case SeverityLevel.Information:
                    return TraceLevel.Info;
                default:
                    return TraceLevel.Verbose;
            }
        }

        internal static CdfClass ToCdfClass(Category category, SeverityLevel level)
        {
            // Order matters: the error tests come first, so CodeMarker with Fatal gives Error,
            // while CodeMarker with Warning gives Entry. (Application, Security) falls through to
            // Information.
            if ((category & Category.Error) != 0 || level <= SeverityLevel.Error) return CdfClass.Error;
            if ((category & Category.CodeMarker) != 0) return CdfClass.Entry;
            if (level == SeverityLevel.Warning) return CdfClass.Warning;
            if (level == SeverityLevel.Verbose) return CdfClass.Verbose;
            return CdfClass.Information;
        }
    }
}
