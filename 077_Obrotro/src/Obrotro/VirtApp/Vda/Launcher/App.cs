using System.Windows;

namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// The WPF application object; Main sets its MainWindow and runs it until the progress window
    /// closes.
    /// </summary>
    public class App : Application
    {
    }
}
