using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// The small progress window shown while the application is made ready. When it is loaded it
    /// starts VirtAppLauncher.BackGroundWorkerThread on a background worker with the launcher's
    /// command line; the worker closes the window when it is done.
    /// </summary>
    public class LauncherProgressWindow : Window, IDisposable
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public LauncherProgressWindow(string[] args)
        {
            Width = 400;
            Height = 120;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            AppVMessage = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
            var panel = new StackPanel();
            panel.Children.Add(AppVMessage);
            panel.Children.Add(new ProgressBar { Height = 16, Margin = new Thickness(10), IsIndeterminate = true });
            Content = panel;

            _worker.DoWork += VirtAppLauncher.BackGroundWorkerThread;
            Loaded += (sender, e) => _worker.RunWorkerAsync(args);
            // Closing the window by hand stops the steps that have not started yet.
            Closing += (sender, e) => _worker.CancelAsync();
        }

        /// <summary>
        /// The text line that tells which application is being launched.
        /// </summary>
        public TextBlock AppVMessage { get; }

        public void Dispose()
        {
            _worker.Dispose();
        }
    }
}
