/*
 * Describes a log source by name and, optionally, by a trace module type. When a type is given,
 * the module name and GUID are read from its TracingModuleAttribute, and a Trace recorder is built
 * for it. LogCdfTrace formats with the invariant culture and does nothing when no recorder was
 * built.
 */
using System;
using System.Globalization;
using Obrotro.Diagnostics;

namespace Obrotro.Cds.CdsUtilities
{
    public class LogSourceModule
    {
        public string ModuleName { get; private set; }
        public string CdfModuleName { get; private set; }
        public string CdfModuleGuid { get; private set; }

        internal Trace CdfRecorder { get; private set; }

        public LogSourceModule(string moduleName)
        {
            // An empty name is rejected here as well as null, and both throw
            // ArgumentNullException.
            if (String.IsNullOrEmpty(moduleName)) throw new ArgumentNullException("moduleName");
            ModuleName = moduleName;
        }

        public LogSourceModule(string moduleName, Type cdfTraceModule) : this(moduleName)
        {
            if (cdfTraceModule == null) return;

            if (!typeof(TraceModule).IsAssignableFrom(cdfTraceModule))
            {
                throw new ArgumentException("CdfTraceModule need to be a subclass of Obrotro.Diagnostics.TraceModule");
            }

            var attrs = cdfTraceModule.GetCustomAttributes(typeof(TracingModuleAttribute), false);
            // A type without TracingModuleAttribute makes attrs empty, so this index throws
            // IndexOutOfRangeException.
            var att = (TracingModuleAttribute)attrs[0];
            CdfModuleName = att.ModuleName;
            CdfModuleGuid = att.ModuleGuid;
            CdfRecorder = new Trace(cdfTraceModule);
        }

        public void LogCdfTrace(Trace.Category category, Trace.SeverityLevel level, string message, object[] args)
        {
            if (CdfRecorder != null)
            {
                // For example, "{0} of {1}" with args {3, 5} gives "3 of 5"; a placeholder beyond
                // the args makes String.Format throw FormatException.
                CdfRecorder.LogTrace(category, level, String.Format(CultureInfo.InvariantCulture, message, args));
            }
        }
    }
}
