using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Obrotro.Diagnostics.Tracing;

namespace Obrotro.Diagnostics
{
    /// <summary>
    /// A named trace module. A record is written to the module's trace provider when its level is at
    /// or below the module's Level (TraceLevel numbers: Error 1 ... Verbose 4); a record above it is
    /// kept by InMemoryTracing until a flush. Every record also goes to the capture sessions that
    /// enabled the module's Guid for its class and level.
    /// Settings (through the module's setting getter, app settings by default):
    /// "TraceProvider.{Name}.Level" and the provider keys read by TraceProviderFactory.
    /// A subclass without arguments takes its name and Guid from its [TracingModule] attribute.
    /// </summary>
    public class TraceModule
    {
        private static long s_traceNumber;
        private static readonly int s_sessionId = GetSessionId();

        private readonly Func<string, string, string> _settingGetter;
        private readonly object _providerLock = new object();
        private ITraceProvider _traceProvider;
        private bool _providerResolved;
        private TraceLevel? _level;

        public TraceModule()
        {
            var attributes = GetType().GetCustomAttributes(typeof(TracingModuleAttribute), false);
            var attribute = attributes.Length != 0 ? (TracingModuleAttribute)attributes[0] : null;
            Name = attribute?.ModuleName ?? GetType().Name;
            Guid = GuidFor(Name, attribute?.ModuleGuid);
        }

        public TraceModule(string name)
            : this(name, (Func<string, string, string>)null)
        {
        }

        /// <param name="settingGetter">(context, key) => value; context is the module name.</param>
        public TraceModule(string name, Func<string, string, string> settingGetter)
            : this(name, null, settingGetter)
        {
        }

        internal TraceModule(string name, string guid, Func<string, string, string> settingGetter)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            Name = name;
            Guid = GuidFor(name, guid);
            _settingGetter = settingGetter;
        }

        public string Name { get; }

        public Guid Guid { get; }

        /// <summary>The most detailed level written to the provider; "TraceProvider.{Name}.Level" or Info.</summary>
        public TraceLevel Level
        {
            get
            {
                if (_level == null)
                {
                    TraceLevel level;
                    var setting = GetSetting("TraceProvider." + Name + ".Level");
                    _level = setting != null && Enum.TryParse(setting, true, out level) ? level : TraceLevel.Info;
                }
                return _level.Value;
            }
            set { _level = value; }
        }

        /// <summary>Made by TraceProviderFactory on first use; null writes to no file.</summary>
        public ITraceProvider TraceProvider
        {
            get
            {
                lock (_providerLock)
                {
                    if (!_providerResolved)
                    {
                        _traceProvider = TraceProviderFactory.Create(Name, _settingGetter);
                        _providerResolved = true;
                    }
                    return _traceProvider;
                }
            }
            set
            {
                lock (_providerLock)
                {
                    _traceProvider = value;
                    _providerResolved = true;
                }
            }
        }

        public bool IsEnabled(TraceLevel level)
        {
            return level != TraceLevel.Off && level <= Level;
        }

        public void TraceError(TC tc, string format, params object[] args) { Write(CdfClass.Error, TraceLevel.Error, tc, format, args); }
        public void TraceError(string format, params object[] args) { Write(CdfClass.Error, TraceLevel.Error, null, format, args); }
        public void TraceWarning(TC tc, string format, params object[] args) { Write(CdfClass.Warning, TraceLevel.Warning, tc, format, args); }
        public void TraceWarning(string format, params object[] args) { Write(CdfClass.Warning, TraceLevel.Warning, null, format, args); }
        public void TraceInformation(TC tc, string format, params object[] args) { Write(CdfClass.Information, TraceLevel.Info, tc, format, args); }
        public void TraceInformation(string format, params object[] args) { Write(CdfClass.Information, TraceLevel.Info, null, format, args); }
        public void TraceVerbose(TC tc, string format, params object[] args) { Write(CdfClass.Verbose, TraceLevel.Verbose, tc, format, args); }
        public void TraceVerbose(string format, params object[] args) { Write(CdfClass.Verbose, TraceLevel.Verbose, null, format, args); }
        public void TraceEntry(TC tc, string format, params object[] args) { Write(CdfClass.Entry, TraceLevel.Verbose, tc, format, args); }
        public void TraceEntry(string format, params object[] args) { Write(CdfClass.Entry, TraceLevel.Verbose, null, format, args); }
        public void TraceExit(TC tc, string format, params object[] args) { Write(CdfClass.Exit, TraceLevel.Verbose, tc, format, args); }
        public void TraceExit(string format, params object[] args) { Write(CdfClass.Exit, TraceLevel.Verbose, null, format, args); }

        /// <summary>Writes an Entry record now and the matching Exit record when disposed.</summary>
        public IDisposable TraceEntryExit(TC tc, string format, params object[] args)
        {
            TraceEntry(tc, format, args);
            return new Scope(() => TraceExit(tc, format, args));
        }

        public IDisposable TraceEntryExit(string format, params object[] args)
        {
            return TraceEntryExit(null, format, args);
        }

        /// <summary>Entry and Exit records named after the calling method.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDisposable TraceEntryExit()
        {
            return TraceEntryExit(null, new StackFrame(1, false).GetMethod()?.Name ?? String.Empty);
        }

        /// <summary>When disposed, writes a Perf record whose "{Elapsed}" is the time taken.</summary>
        public IDisposable TracePerformance(TC tc, string format, params object[] args)
        {
            var stopwatch = Stopwatch.StartNew();
            return new Scope(() =>
            {
                var message = Format(format, args).Replace("{{Elapsed}}", "{Elapsed}")
                    .Replace("{Elapsed}", stopwatch.Elapsed.ToString());
                Write(CdfClass.Perf, TraceLevel.Info, tc, message, null);
            });
        }

        public IDisposable TracePerformance(string format, params object[] args)
        {
            return TracePerformance(null, format, args);
        }

        /// <param name="always">Writes to the provider whatever the module's Level.</param>
        internal void Write(CdfClass cdfClass, TraceLevel level, TC tc, string format, object[] args, bool always = false)
        {
            bool toProvider = always || IsEnabled(level);
            bool toCapture = CdfCapture.IsEnabled(Guid, cdfClass, (int)level);
            var record = new CdfTraceRecord(Interlocked.Increment(ref s_traceNumber), DateTime.Now, s_sessionId,
                ProcessId, Thread.CurrentThread.ManagedThreadId, 0, Name, cdfClass, (int)level, Format(format, args),
                tc?.Method, tc?.File, tc?.Line ?? 0, tc?.Comment ?? String.Empty);
            if (toProvider)
            {
                WriteToProvider(record);
            }
            else
            {
                InMemoryTracing.Add(this, record);
            }
            if (toCapture)
            {
                CdfCapture.Dispatch(Guid, record);
            }
        }

        internal void WriteToProvider(ICdfTraceRecord record)
        {
            try
            {
                TraceProvider?.WriteRecord(record);
            }
            catch (Exception)
            {
                // A failing log file must not fail the code that traces.
            }
        }

        internal string GetSetting(string key)
        {
            return (_settingGetter ?? TraceProviderFactory.SettingGetter)(Name, key);
        }

        private static string Format(string format, object[] args)
        {
            if (format == null) return String.Empty;
            if (args == null || args.Length == 0) return format;
            try
            {
                return String.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>The given Guid, else one made from the name, so that a module and its installer agree.</summary>
        internal static Guid GuidFor(string name, string guid)
        {
            Guid result;
            if (guid != null && Guid.TryParse(guid, out result)) return result;
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(name.ToUpperInvariant()));
                var bytes = new byte[16];
                Array.Copy(hash, bytes, 16);
                bytes[7] = (byte)((bytes[7] & 0x0F) | 0x50);
                bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
                return new Guid(bytes);
            }
        }

        private static int ProcessId
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        private static int GetSessionId()
        {
            try
            {
                return Process.GetCurrentProcess().SessionId;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private sealed class Scope : IDisposable
        {
            private Action _onDispose;

            public Scope(Action onDispose)
            {
                _onDispose = onDispose;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _onDispose, null)?.Invoke();
            }
        }
    }
}
