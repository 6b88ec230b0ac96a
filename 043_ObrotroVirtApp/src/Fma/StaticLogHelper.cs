// Stands in for the logging helpers of the maker's SDK utilities (Obrotro.Fma.Sdk.Utilities),
// which are not in the sources: a log source names a trace module, and the static helper writes
// each message to that module through the tracing library (106).
using System.Collections.Generic;
using System.Linq;
using Obrotro.Diagnostics;

namespace Obrotro.Fma.Sdk.Utilities
{
    public interface IFmaLog
    {
        IFmaLog ToSplunk();

        IFmaLog WithProperties(Dictionary<string, object> properties);

        void TraceMsg(string message);

        void TraceErr(string message);
    }

    public interface IStaticLogHelperFactory
    {
        IFmaLog BuildFmaLog();
    }

    /// <summary>
    /// Writes to the trace module of the given name; properties are appended to the message.
    /// </summary>
    public class LogSourceModule : IFmaLog
    {
        private readonly TraceModule module;
        private readonly string properties;

        public LogSourceModule(string moduleName, string moduleGuid)
            : this(new TraceModule(moduleName), null)
        {
        }

        private LogSourceModule(TraceModule module, string properties)
        {
            this.module = module;
            this.properties = properties;
        }

        public IFmaLog ToSplunk()
        {
            return this;
        }

        public IFmaLog WithProperties(Dictionary<string, object> properties)
        {
            return new LogSourceModule(module, string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)));
        }

        public void TraceMsg(string message)
        {
            module.TraceInformation("{0}", properties == null ? message : message + " [" + properties + "]");
        }

        public void TraceErr(string message)
        {
            module.TraceError("{0}", properties == null ? message : message + " [" + properties + "]");
        }
    }
}

namespace Obrotro.Fma.Sdk.Utilities.Logging
{
    /// <summary>
    /// One log per factory type, built on first use.
    /// </summary>
    public class StaticLogHelper<TFactory> where TFactory : IStaticLogHelperFactory, new()
    {
        private static IFmaLog logger;

        public static IFmaLog Logger
        {
            get { return logger ?? (logger = new TFactory().BuildFmaLog()); }
        }
    }
}
