/*
 * Runs the capture as a Windows service: OnStart picks a capture session from the "Site" app
 * setting (EtlSession for VDA, CsvSession otherwise), starts it, then switches logging to CDF.
 * Custom control codes are dispatched to flush, rotate, apply-config and stop handlers that check
 * whether the session supports the operation, and after every command a named global event is
 * signalled so a waiting client can continue. Logging moves to the private log around
 * reconfiguration and before stopping. Errors are traced and the in-memory trace flushed; only
 * start failures are rethrown. Disposal takes each resource with Interlocked.Exchange so it is
 * released once.
 */
using Obrotro.Diagnostics.CdfCaptureService.Tracing;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Diagnostics.CdfCaptureService.Utils;
using System;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.ComponentModel;
using System.Threading;
using System.Security.AccessControl;

namespace Obrotro.Diagnostics.CdfCaptureService
{
    class CdfCaptureService : ServiceBase
    {
        IContainer components;

        /// <summary>
        /// The Global\ prefix puts these names in the machine-wide namespace so clients in other
        /// sessions open the same objects; the event is set after every custom command, letting a
        /// client that created it wait for completion.
        /// </summary>
        public const string CustomCommandMutexName = "Global\\CdfCaptureService:CustomCommandMutex";
        public const string CustomCommandEventName = "Global\\CdfCaptureService:CustomCommandEvent";
        
        /// <summary>
        /// Service custom control codes must lie in 128–255, so Flush is 128 and the implicit
        /// values follow: Rotate 129, ApplyConfig 130, Stop 131.
        /// </summary>
        public enum ServiceCommands
        {
            None    = 0,
            
            Flush   = 128,
            
            Rotate,
            
            ApplyConfig,
            
            Stop,
        }
        
        /// <summary>
        /// Only VDA changes behaviour in OnStart; every other value, including Other, gets a CSV
        /// session.
        /// </summary>
        internal enum SiteIds
        {
            DDC         = 0,
            Connector   = 1,
            VDA         = 2,
            StudioPool  = 3,
            
            Other       = int.MaxValue
        }

        SiteIds _siteId;
        ICaptureSession _captureSession;
        /// <summary>
        /// Created by the callback handed to the session's OnStart and held until OnStop or
        /// disposal, so its exit trace marks the end of the running period.
        /// </summary>
        IDisposable _entryExitTracker;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
        
        public SiteIds SiteId
        {
            get
            {
                return _siteId;
            }
        }
        
        public ICaptureSession CaptureSession
        {
            get
            {
                return _captureSession;
            }
        }

        /// <summary>
        /// Holds the command being processed while OnCustomCommand runs and returns to None in its
        /// innermost finally, even when the handler or the event signal fails.
        /// </summary>
        public ServiceCommands ServiceCommand { get; private set; }

        public CdfCaptureService()
        {
            this.InitializeComponent();
            this.ServiceName = ComponentInstaller.ServiceName;
            this.AutoLog = true;
        }

        /// <summary>
        /// These wrappers expose the protected lifecycle handlers so the service logic can be
        /// driven directly, without the service control manager.
        /// </summary>
        public void ExecuteStart(string[] args)
        {
            OnStart(args);
        }

        public void ExecuteCustomCommand(int command)
        {
            OnCustomCommand(command);
        }

        public void ExecuteStop()
        {
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            // Wait for the debugger
            DebuggerSupport.WaitForDebuggerAttached();
            if (Debugger.IsAttached)
            {
                // 600000 ms gives ten minutes before the service control manager treats the start
                // as hung while a debugger is attached.
                RequestAdditionalTime(600000);
            }

            using (Log.Default.TraceEntryExit(new TC(), "CdfCaptureService.OnStart"))
            {
                try
                {
                    // Parsing ignores case and accepts numeric strings, so "vda" or "2" both
                    // select VDA; a missing setting (null) fails parsing and defaults to DDC. An
                    // undefined number such as "7" still parses and is treated like any non-VDA
                    // site.
                    if (!Enum.TryParse(ConfigurationManager.AppSettings["Site"], true, out _siteId))
                    {
                        _siteId = SiteIds.DDC;
                    }

                    if (_siteId == SiteIds.VDA)
                    {
                        _captureSession = new EtlSession(this);
                    }
                    else
                    {
                        _captureSession = new CsvSession(this);
                    }

                    // The callback is handed to the session's OnStart rather than run here; the
                    // tracker it creates records the process path, id, account and machine, and
                    // stays open until DisposeEntryExitTracker.
                    _captureSession.OnStart(()=> { _entryExitTracker = Log.Default.TraceEntryExit(new TC(), "\"{0}\" (Process Id={1}) running as: \"{2}\" on machine: \"{3}\"", typeof(Program).Assembly.Location, Process.GetCurrentProcess().Id, WindowsIdentity.GetCurrent().Name, Environment.MachineName); });
                }
                catch (Exception e)
                {
                    Log.Default.TraceError(new TC(), "CdfCaptureService.OnStart - Error: {0}", e);
                    InMemoryTracing.Flush(TraceLevel.Info, null);
                    // Rethrowing makes the service start fail, after the error has been traced and
                    // the in-memory trace buffer flushed.
                    throw;
                }
            }
            
            try
            {
                // Logging switches to CDF only after the session has started; a failure here also
                // fails the start.
                Log.UseCdf();
            }
            catch (Exception e)
            {
                Log.Default.TraceError(new TC(), "CdfCaptureService.OnStart - Error: {0}", e);
                InMemoryTracing.Flush(TraceLevel.Info, null);
                throw;
            }
        }

        protected override void OnCustomCommand(int command)
        {
            // Any integer is accepted; values outside the four commands match no case and only go
            // through the event signal and reset below.
            using (Log.Default.TraceEntryExit(new TC(), "OnCustomCommand({0})", (ServiceCommands)command))
            {
                try
                {
                    ServiceCommand = (ServiceCommands)command;
                    switch (ServiceCommand)
                    {
                        case ServiceCommands.Flush:
                            FlushCommand();
                            break;
                        case ServiceCommands.Rotate:
                            RotateCommand();
                            break;
                        case ServiceCommands.ApplyConfig:
                            ApplyConfigCommand();
                            break;
                        case ServiceCommands.Stop:
                            StopCommand();
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Errors from a command are traced and swallowed so the service keeps running;
                    // the nested try keeps a failing logger from escaping.
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.OnCustomCommand - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    try
                    {
                        // Only Set is needed, hence Modify rights. If no client has created the
                        // event, OpenExisting throws and the error is traced and ignored.
                        using (EventWaitHandle customCommandEvent = EventWaitHandle.OpenExisting(CustomCommandEventName, EventWaitHandleRights.Modify))
                        {
                            customCommandEvent.Set();
                        }
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            Log.Default.TraceError(new TC(), "CdfCaptureService.OnCustomCommand - Error: {0}", e);
                            InMemoryTracing.Flush(TraceLevel.Info, null);
                        }
                        catch
                        {
                        }
                    }
                    finally
                    {
                        ServiceCommand = ServiceCommands.None;
                    }
                }
            }
        }

        void FlushCommand()
        {
            // Each command handler asks the session first and does nothing when the operation is
            // not supported.
            if (!CaptureSession.CanFlush)
            {
                return;
            }

            Log.Default.TraceInformation(new TC(), "CdfCaptureService.FlushCommand...");

            using (Log.Default.TracePerformance(new TC(), "CdfCaptureService.FlushCommand - Took: {Elapsed}"))
            {
                CaptureSession.Flush();
            }

            // The private log is flushed only after a flush actually ran and its timed block has
            // closed.
            Log.FlushPrivateLog();
        }

        void RotateCommand()
        {
            if (!CaptureSession.CanRotate)
            {
                return;
            }

            Log.Default.TraceInformation(new TC(), "CdfCaptureService.RotateCommand...");

            using (Log.Default.TracePerformance(new TC(), "CdfCaptureService.RotateCommand - Took: {{Elapsed}}"))
            {
                CaptureSession.Rotate();
            }

            Log.FlushPrivateLog();
        }

        void ApplyConfigCommand()
        {
            if (!CaptureSession.CanApplyConfig)
            {
                return;
            }

            Log.Default.TraceInformation(new TC(), "CdfCaptureService.ApplyConfigCommand...");
            
            using (Log.Default.TracePerformance(new TC(), "CdfCaptureService.ApplyConfigCommand - Took: {{Elapsed}}"))
            {
                try
                {
                    // Logging moves to the private log for the reconfiguration and back to CDF
                    // afterwards; a failure to switch either way is traced but does not keep the
                    // config from being applied.
                    Log.UsePrivateLog();
                }
                catch (Exception e)
                {
                    Log.Default.TraceError(new TC(), "CdfCaptureService.ApplyConfigCommand - Error: {0}", e);
                    InMemoryTracing.Flush(TraceLevel.Info, null);
                }
                // An exception here leaves the method before the switch back to CDF, and
                // OnCustomCommand traces it.
                CaptureSession.ApplyConfig();

                try
                {
                    Log.UseCdf();
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.ApplyConfigCommand - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch
                    {
                    }
                }
            }
        }

        void StopCommand()
        {
            // The logger is released before the capability check, so logging is on the private log
            // even when the session cannot stop and the method returns early.
            DisposeLogger();

            if (!CaptureSession.CanStop)
            {
                return;
            }

            Log.Default.TraceInformation(new TC(), "CdfCaptureService.StopCommand...");

            using (Log.Default.TracePerformance(new TC(), "CdfCaptureService.StopCommand - Took: {{Elapsed}}"))
            {
                CaptureSession.Stop();
            }

            Log.FlushPrivateLog();

            try
            {
                // If the stop request throws, the error is traced, both logs are flushed and the
                // process kills itself so the service still ends.
                ServiceControlManager.StopService(null, ComponentInstaller.ServiceName, TimeSpan.FromSeconds(30), true);
            }
            catch (Exception e)
            {
                try
                {
                    Log.Default.TraceError(new TC(), "CdfCaptureService.StopCommand - Failed to stop service. Will kill process. Error: {0}.", e);
                    InMemoryTracing.Flush(TraceLevel.Info, null);
                    Log.FlushPrivateLog();

                    Process.GetCurrentProcess().Kill(); // ServiceControlManager failed!
                }
                catch 
                {
                }
            }
        }

        protected override void OnStop()
        {
            // If no session exists, for example after a failed start, the call on CaptureSession
            // below throws and is traced like any other session error.
            DisposeLogger();

            using (Log.Default.TraceEntryExit(new TC(), "CdfCaptureService.OnStop"))
            {
                try
                {
                    CaptureSession.OnStop();
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.OnStop - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch 
                    {
                    }
                }

                try
                {
                    // The tracker is disposed after the session's stop, so its exit trace follows
                    // the stop.
                    DisposeEntryExitTracker();
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.OnStop - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only on an explicit Dispose; the finalizer path goes
            // straight to the base class.
            if (disposing)
            {
                try
                {
                    DisposeSession();
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.Dispose - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch
                    {
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The two steps run independently: a failed provider dispose still lets logging switch to
        /// the private log.
        /// </summary>
        void DisposeLogger()
        {
            try
            {
                Log.Default.TraceProvider?.Dispose();
            }
            catch
            {
            }
            try
            {
                Log.UsePrivateLog();
            }
            catch
            {
            }
        }

        void DisposeSession()
        {
            // The null check is a fast path; Interlocked.Exchange hands the instance to exactly
            // one caller, so concurrent or repeated calls dispose it at most once.
            if (CaptureSession != null)
            {
                try
                {
                    ICaptureSession captureSession = Interlocked.Exchange(ref _captureSession, null);
                    if (captureSession == null)
                    {
                        return;
                    }
                    captureSession.Dispose();
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.DisposeSession - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                if (components != null)
                {
                    Interlocked.Exchange(ref components, null)?.Dispose();
                }
            }
            catch (Exception e)
            {
                try
                {
                    Log.Default.TraceError(new TC(), "CdfCaptureService.Dispose - Error: {0}", e);
                    InMemoryTracing.Flush(TraceLevel.Info, null);
                }
                catch
                {
                }
            }

            try
            {
                // After OnStop the tracker is usually already gone, and this call then finds null
                // and does nothing.
                DisposeEntryExitTracker();
            }
            catch (Exception e)
            {
                try
                {
                    Log.Default.TraceError(new TC(), "CdfCaptureService.Dispose - Error: {0}", e);
                    InMemoryTracing.Flush(TraceLevel.Info, null);
                }
                catch
                {
                }
            }
        }

        void DisposeEntryExitTracker()
        {
            // Same take-and-null pattern: a second call sees null and skips the dispose.
            if (_entryExitTracker != null)
            {
                try
                {
                    Interlocked.Exchange(ref _entryExitTracker, null)?.Dispose();
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Default.TraceError(new TC(), "CdfCaptureService.DisposeEntryExitTracker - Error: {0}", e);
                        InMemoryTracing.Flush(TraceLevel.Info, null);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
