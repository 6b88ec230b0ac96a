/*
 * Hosts the Windows service. On start it launches the IPC server's run loop with a cancellation
 * token and keeps the returned task. On stop it cancels that token, blocks until the task ends,
 * disposes the token source and then disposes the update service. OnStart must run before OnStop,
 * because OnStop reads the stored task.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using ObdaVik.Services;
using Serilog;

namespace ObdaVik
{
    public class ObdaVik : ServiceBase
    {
        private static readonly string LogTag = typeof(ObdaVik).Name;

        private readonly ILogger logger;
        private readonly IServiceIpcServer serviceIpcServer;
        private readonly IUpdateService updateService;

        /// <summary>
        /// Holds the IPC server's task from OnStart; it stays null until the service has started,
        /// and OnStop waits on it.
        /// </summary>
        private Task mainTask;

        private readonly CancellationTokenSource cts;

        public ObdaVik(ILogger logger, IServiceIpcServer serviceIpcServer, IUpdateService updateService)
        {
            this.logger = logger;
            this.serviceIpcServer = serviceIpcServer;
            this.updateService = updateService;
            this.cts = new CancellationTokenSource();
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            this.logger.Information("ObdaVik starting...");
            // DoWork returns the server's task without awaiting it, so OnStart hands control back
            // to the service control manager while the IPC loop keeps running.
            this.mainTask = this.DoWork(this.cts.Token);
            this.logger.Information("ObdaVik started.");
        }

        private Task DoWork(CancellationToken ct)
        {
            return this.serviceIpcServer.Run(ct);
        }

        private void CleanUp()
        {
            this.updateService.Dispose();
        }

        protected override void OnStop()
        {
            this.logger.Information("ObdaVik stopping..");

            //shutdown the IPC server...
            this.cts.Cancel();
            // Blocks the stop request until the IPC loop has seen the cancellation and torn down
            // its pipe; only after that is the token source disposed and the update service
            // released.
            this.mainTask.GetAwaiter().GetResult();
            this.cts.Dispose();

            this.CleanUp();
            this.logger.Information("ObdaVik stopped.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private IContainer components = null;
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
