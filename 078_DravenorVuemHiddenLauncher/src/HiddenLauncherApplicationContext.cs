/*
 * Creating this context touches the manager singleton, whose initialization does all the
 * launching.
 */
using System.Windows.Forms;

namespace Dravenor.Vuem.HiddenLauncher
{
    public class HiddenLauncherApplicationContext : ApplicationContext
    {
        private HiddenLauncherApplicationManager manager = HiddenLauncherApplicationManager.GetHiddenLauncherApplicationManagerObject();
    }
}
