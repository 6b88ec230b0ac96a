using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace JalvaRa.Diagnostics
{
	/// <summary>
	/// Function trace instances are obtained through Enter() and returned to
	/// a shared pool by Exit(). Calls to Log(), Error() and the other trace
	/// methods are written to the configured trace listeners, subject to the
	/// maximum level set by ConfigureTrace().
	/// 
	/// Diagnostics logging is configured once per process. FunctionTrace
	/// instances are lightweight and have little performance overhead at
	/// creation or destruction.
	/// </summary>
	/// 
	public class FunctionTrace
	{
		private static AssemblyName _assembly = null;
		private static System.Diagnostics.DefaultTraceListener _defaultTraceListener = new System.Diagnostics.DefaultTraceListener();
		private static FileTraceListener _fileTracer = null;
		private static FunctionTraceLevel _maxLevel = FunctionTraceLevel.Off;
		private static string _path = null;
		private static string _logFileName = null;
		private static uint _maxLogFileSizeMB = 0;
		private static int _maxNumOfLogsRetained = -1;
		private static int _maxNumOfZipsRetained = -1;

		private const FunctionTraceLevel DefaultEntryExitLevel = FunctionTraceLevel.Short;

		private string _function = "";
		private FunctionTraceLevel _level = FunctionTraceLevel.Error;
		private StringBuilder _builder = null;
		internal static volatile int _numInstancesCreated = 0;

		internal static FunctionTracePool _tracers = new FunctionTracePool();

		/// <summary>
		/// Method allowing Analytics exceptions to be logged.
		/// </summary>
		private static Action<Exception, String, String, Boolean, Boolean> _analyticsExceptionReporter;
		public static void SetAnalyticsExceptionReporter(Action<Exception, String, String, Boolean, Boolean> reporter)
		{
			_analyticsExceptionReporter = reporter;
		}

		/// <summary>
		/// Constructor always constructs an instance, regardless of whether
		/// logging will be enabled. Full calls are enabled if Configure() is
		/// also called.
		/// </summary>
		private FunctionTrace()
		{
			// create the string builder once per active object
			_builder = new StringBuilder();

			// track total number created
			int count = _numInstancesCreated;
			if (count != 0)
			{
				if (count == -1)
					count = 1;
				else
					count++;

				_numInstancesCreated = count;
			}
		}

		/// <summary>
		/// This function configures global trace settings for the process. It should be called
		/// once before calling FunctionTrace().
		/// </summary>
		/// <param name="path">Path for logging. If none is passed, no log file is created.
		/// </param>
		/// <param name="level">The requested logging level. If set to FunctionTraceLevel.Off, then
		/// Enter() and Exit() will return no-ops and no call logging will be generated.</param>
		/// <param name="logFileName">Log file name.</param>
		public static void ConfigureTrace(FunctionTraceLevel level, string path, string logFileName, AssemblyName assembly = null, uint maxLogFileSizeMB = 0, int maxNumOfLogsRetained = -1, int maxNumOfZipsRetained = 0, string listenerName = null)
		{
			_path = path;
			_logFileName = logFileName;
			_maxLevel = (FunctionTraceLevel)Math.Min((uint)level, (uint)FunctionTraceLevel.Full);
			_maxLogFileSizeMB = maxLogFileSizeMB;
			_maxNumOfLogsRetained = maxNumOfLogsRetained;
			_maxNumOfZipsRetained = maxNumOfZipsRetained;

			// if we are logging at all, create the shared file traceListener
			if (_maxLevel != FunctionTraceLevel.Off && path != null)
			{
				_fileTracer = new FileTraceListener(_path, _logFileName, (uint)_maxLevel, _maxLogFileSizeMB, _maxNumOfLogsRetained, _maxNumOfZipsRetained, false);

				// use specified name (e.g. plugin trace manager will identify the trace listeners by name so they can retrieve
				// and apply settings from the settings file)
				_fileTracer.Name = listenerName ?? "syncFileListener";

				System.Diagnostics.Trace.Listeners.Add(_fileTracer);
			}

			_assembly = assembly;
			if (_assembly != null)
				TraceAssemblyInfo(MethodBase.GetCurrentMethod());

			// remove out of date logs if needed
			if (_fileTracer != null)
				_fileTracer.CleanupLogs();
		}

		private static void TraceAssemblyInfo(MethodBase method)
		{
			// Trace assembly and OS information
			FunctionTrace t = GetTracer();
			t._level = FunctionTraceLevel.Short;

			t.TraceEntry(method);
			t.Log("OS version = {0}", Environment.OSVersion.ToString());
			if (_assembly != null)
				t.Log("{0}", _assembly.FullName);
		}

		/// <summary>
		/// MaxLevel is used to determine whether external logging is configured or off.
		/// </summary>
		public static JalvaRa.Diagnostics.FunctionTraceLevel MaxLevel
		{
			get
			{
				return _maxLevel;
			}
		}

		/// <summary>
		/// Method returns a custom configured FunctionTrace object. The caller should
		/// call Exit() on it before returning.
		/// </summary>
		/// <param name="method">Is the method whose name is added as a prefix in all log calls</param>
		/// <returns>A ready-to-use function tracing object.</returns>
		public static FunctionTrace Enter(MethodBase method)
		{
			FunctionTrace t = GetTracer();
			t._level = FunctionTraceLevel.Short;
			t.TraceEntry(method);
			return t;
		}

		/// <summary>
		/// Method returns a custom configured FunctionTrace object. The caller should
		/// call Exit() on it before returning.
		/// </summary>
		/// <param name="method">Is the method whose name is added as a prefix in all log calls</param>
		/// <param name="level">Is the level to use for the Enter() call.</param>
		/// <returns>A ready-to-use function tracing object.</returns>
		public static FunctionTrace Enter(MethodBase method, FunctionTraceLevel level)
		{
			FunctionTrace t = GetTracer();
			t._level = level;
			t.TraceEntry(method);
			return t;
		}

		/// <summary>
		/// Method returns a custom configured FunctionTrace object. 
		/// The caller should call Exit() on it before returning.
		/// This version logs a string and an optional parameter set at the
		/// same time as for tracing entry, which otherwise only logs the name.
		/// </summary>
		/// <param name="method">Is the method whose name is added as a prefix in all log calls</param>
		/// <param name="level">Is the level to use for the Enter() call.</param>
		/// <param name="format">Is the format string to log (same as C# string.Format).</param>
		/// <param name="args">Is the argument list for the format.</param>
		/// <returns> A ready-to-use function tracing object </returns>
		public static FunctionTrace Enter(MethodBase method, FunctionTraceLevel level, string format, params object[] args)
		{
			FunctionTrace t = GetTracer();
			t._level = level;
			try
			{
				t.TraceEntry(method, format, args);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
			return t;
		}

		/// <summary>
		/// Called by Enter(), this method writes the entry trace for function entry
		/// unless it is skipped because the current level is not compatible.
		/// </summary>
		/// <param name="method">Is the method calling trace.</param>
		private void TraceEntry(MethodBase method, string format = null, params object[] args)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;

			try
			{
				_builder.Remove(0, _builder.Length);
				_builder.Append(method.ReflectedType.FullName);
				if (method.Name[0] != '.')
					_builder.Append('.');
				_builder.Append(method.Name);
					
				_function = _builder.ToString();

				UInt32 index = (UInt32)(_level);
				string category = "Entry" + index.ToString().Trim();

				if (format == null)
				{
					if (_level <= _maxLevel)
						TraceInternal(_function, category);
				}
				else
				{
					_builder.Remove(0, _builder.Length);
					_builder.Append(_function);
					_builder.Append(" ");
					_builder.AppendFormat(format, args);

					if (_level <= _maxLevel)
						TraceInternal(_builder.ToString(), category);
				}
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Called by the method that also called Enter(), writes
		/// the exit trace.
		/// </summary>
		public void Exit()
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;

			try
			{
				UInt32 index = (UInt32)(_level);
				string category = "Exit" + index.ToString().Trim();

				// Same as the entry level is on the assumption that
				// you pay attention to function level tracing.
				if (_level <= _maxLevel)
					TraceInternal(_function, category);

				// return to pool
				SaveTracer(this);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Called by the method that also called Enter(), similar
		/// to Exit(), but this version can specify a message to append to
		/// the exit trace.
		/// </summary>
		/// <param name="format">Is the format string to log (same as C# string.Format).</param>
		/// <param name="args">Is the argument list for the format.</param>
		public void Exit(string format, params object[] args)
		{
			try
			{
				if (_maxLevel == FunctionTraceLevel.Off)
					return;

				UInt32 index = (UInt32)(_level);
				string category = "Exit" + index.ToString().Trim();

				string message = _function + " " + string.Format(format, args);

				// Same as the entry level is on the assumption that
				// you pay attention to function level tracing.
				if (_level <= _maxLevel)
					TraceInternal(message, category);

				// return to pool
				SaveTracer(this);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Logs a message prefixed with the function name at the level
		/// given to Enter().
		/// </summary>
		/// <param name="format">Is the format string to log (same as C# string.Format).</param>
		/// <param name="args">Is the argument list for the format.</param>
		public void Log(string format, params object[] args)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;

			try
			{
				UInt32 index = (UInt32)(_level);
				string category = "Trace" + index.ToString().Trim();

				string message = _function + " " + string.Format(format, args);

				if (_level <= _maxLevel)
					TraceInternal(message, category);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Called to log an error level message. These messages show up at
		/// all tracing levels other than off. Ideally, each catch block
		/// has one of these in it.
		/// </summary>
		/// <param name="format">Is the format string to log (same as C# string.Format).</param>
		/// <param name="args">Is the argument list for the format.</param>
		public void Error(string format, params object[] args)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;
			try
			{
				UInt32 index = 1;
				string category = "Error" + index.ToString().Trim();

				string message = _function + " " + string.Format(format, args);

				TraceInternal(message, category);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Logs a message with the function context at the specified level.
		/// If no arguments are provided, format is used for the message text.
		/// This allows strings with format characters to be logged directly. 
		/// </summary>
		/// <param name="level">The level that this message should be traced at.</param>
		/// <param name="format">Is the format string to log (same as C# string.Format).</param>
		/// <param name="args">Is the argument list for the format.</param>
		public void Log(FunctionTraceLevel level, string format, params object[] args)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;
			
			try
			{
				string category = "Trace" + (UInt32)level;
				string message = _function + " " + (args.Length == 0 ? format : string.Format(format, args));

				if (level <= _maxLevel)
					TraceInternal(message, category);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		public void Private(string format, params object[] args)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;

			try
			{
				UInt32 index = (UInt32)(_level);
				string category = "Private" + index.ToString().Trim();

				_builder.Remove(0, _builder.Length);
				_builder.Append(_function);
				_builder.Append(" ");
				_builder.AppendFormat(format, args);

				if (_level <= _maxLevel)
					TraceInternal(_builder.ToString(), category);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		public void Private(FunctionTraceLevel level, string format, params object[] args)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;

			try
			{
				UInt32 index = (UInt32)(level);
				string category = "Private" + index.ToString().Trim();

				_builder.Remove(0, _builder.Length);
				_builder.Append(_function);
				_builder.Append(" ");
				_builder.AppendFormat(format, args);

				if (level <= _maxLevel)
					TraceInternal(_builder.ToString(), category);
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		public void Debug(FunctionTraceLevel level, string format, params object[] args)
		{
			#if DEBUG
			if (_maxLevel == FunctionTraceLevel.Off)
			return;

			try
			{
				UInt32 index = (UInt32)(level);
				string category = "Private" + index.ToString().Trim();

				_builder.Remove(0, _builder.Length);
				_builder.Append(_function);
				_builder.Append(" ");
				_builder.AppendFormat(format, args);

				if (level <= _maxLevel)
					TraceInternal(_builder.ToString(), category);
			}
			catch (System.Exception ex)
			{
				this.Log(FunctionTraceLevel.Error, "Failed to write trace.");
				this.Log(FunctionTraceLevel.Error, ex.ToString());
			}
#endif
		}

		public void Except(System.Exception exception)
		{
			if (_maxLevel == FunctionTraceLevel.Off)
				return;

			try
			{
				// Log the exception details
				this.Log(FunctionTraceLevel.Error, "Exception:{0}", exception.GetType());
				this.TraceInternal(exception.ToString());

				if (_analyticsExceptionReporter != null)
				{
					try
					{
						var asmName = (_assembly != null) ? _assembly.FullName : string.Empty;
						_analyticsExceptionReporter(
							exception,
							_function,
							asmName,
							false,
							false);
					}
					catch (Exception reportException)
					{
						// If reporting the exception failed, log to the file log
						this.Log(FunctionTraceLevel.Error, "GA Exception Reporting Exception:{0}", reportException.GetType());
						this.TraceInternal(reportException.ToString());
					}
				}
			}
			catch (System.Exception ex)
			{
				_defaultTraceListener.WriteLine("Failed to write trace.");
				_defaultTraceListener.WriteLine(ex.ToString());
			}
		}

		public void TraceInternal(string message, string category=null)
		{
			// Log trace message, with its category when one is given
			if (category != null)
				System.Diagnostics.Trace.WriteLine(message, category);
			else
				System.Diagnostics.Trace.WriteLine(message);
		}

		private static FunctionTrace GetTracer()
		{
			FunctionTrace t = null;

			t = _tracers.GetPooledTrace();

			if (t != null)
			{
				// reset the function name and level of the pooled tracer
				t._function = "";
				t._level = FunctionTraceLevel.Error;
			}
			else
				t = new FunctionTrace();

			return t;
		}

		private static void SaveTracer(FunctionTrace trace)
		{
			// clear out the function name
			trace._function = "";

			_tracers.RecycleTraceToPool(trace);
		}

		public static string LogPath
		{
			get
			{
				if (_fileTracer != null)
					return _fileTracer.LogPath;
				else
					return string.Empty;
			}
		}
	}
}
