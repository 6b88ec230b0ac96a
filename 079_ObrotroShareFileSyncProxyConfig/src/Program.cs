/*
 * Runs the proxy settings dialog, at most one copy per Windows user name. It fixes the TLS
 * versions for the process's HTTP requests, takes a per-user named mutex and sets up tracing from
 * application settings. It then runs the settings form on this STA thread until the form closes.
 */
namespace Obrotro.ShareFile.Sync.ProxyConfig
{
    using System;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using JalvaRa.Diagnostics;

    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            // This setting is process-wide, so the connectivity test the model runs when OK is
            // pressed is limited to TLS 1.1 or 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var mutexID = "ShareFile-ProxyConfig-" + Environment.UserName;
            using (var mtxInstance = new Mutex(false, mutexID))
            {
                // A zero timeout means a second copy for the same user fails the wait and returns
                // at once. The first copy holds the mutex until Run returns and the using block
                // disposes it.
                if (!mtxInstance.WaitOne(0, false))
                {
                    return;
                }

                // Tracing has to be configured before the form is built, because the form's model
                // traces from its constructor onward.
                InitializeLogging("ProxySettings");
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new ProxySettings());
            }
        }

        private static void InitializeLogging(string logFileName)
        {
            var logLevel = ProxyConfig.Properties.Settings.Default.LogLevel;
            var logPath = ProxyConfig.Properties.Settings.Default.LogPath;
            var logFileSize = ProxyConfig.Properties.Settings.Default.MaxLogFileSizeInMB;
            var logsMaxRetained = ProxyConfig.Properties.Settings.Default.MaxNumOfLogsRetained;
            FunctionTrace.ConfigureTrace((FunctionTraceLevel) logLevel, logPath, logFileName,
                Assembly.GetExecutingAssembly().GetName(), logFileSize, logsMaxRetained);

            var tracer = FunctionTrace.Enter(MethodBase.GetCurrentMethod());
            tracer.Log(@"Running OS version = {0}", Environment.OSVersion);
            tracer.Log(@"ProxyConfig version = {0}", Assembly.GetExecutingAssembly().GetName().Version);
            tracer.Exit();
        }
    }
}
