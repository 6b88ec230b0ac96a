/*
 * Holds the RunScript given at construction for use by derived runners.
 */
namespace Obrotro.VirtApp.Vda.Common
{
    public class PowerShellRunner
    {
        protected RunScript RunScript { get; set; }

        public PowerShellRunner(RunScript runScript)
        {
            RunScript = runScript;
        }
    }
}
