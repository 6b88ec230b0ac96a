// Stands in for RunspaceInvoke and the pipeline API (Runspace.CreatePipeline, Pipeline,
// PipelineReader) of Windows PowerShell's System.Management.Automation, which the
// PowerShellStandard.Library reference assembly leaves out. Both run their commands through the
// PowerShell class on a runspace.
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public class RunspaceInvoke : IDisposable
    {
        private readonly Runspace runspace;
        private readonly bool ownsRunspace;

        public RunspaceInvoke()
        {
            runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            ownsRunspace = true;
        }

        public RunspaceInvoke(Runspace runspace)
        {
            this.runspace = runspace;
        }

        public Collection<PSObject> Invoke(string script)
        {
            using (var powerShell = PowerShell.Create())
            {
                powerShell.Runspace = runspace;
                return powerShell.AddScript(script).Invoke();
            }
        }

        public void Dispose()
        {
            if (ownsRunspace)
            {
                runspace.Dispose();
            }
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            return new Pipeline(runspace);
        }
    }

    public sealed class Pipeline : IDisposable
    {
        private readonly PowerShell powerShell = PowerShell.Create();

        internal Pipeline(Runspace runspace)
        {
            powerShell.Runspace = runspace;
        }

        public CommandCollection Commands => powerShell.Commands.Commands;

        public bool HadErrors => powerShell.HadErrors;

        public PipelineReader Error => new PipelineReader(powerShell.Streams.Error);

        public Collection<PSObject> Invoke()
        {
            return powerShell.Invoke();
        }

        public void Dispose()
        {
            powerShell.Dispose();
        }
    }

    /// <summary>
    /// Reads the error records the invocation wrote, each wrapped in a PSObject.
    /// </summary>
    public sealed class PipelineReader
    {
        private readonly PSDataCollection<ErrorRecord> errors;

        internal PipelineReader(PSDataCollection<ErrorRecord> errors)
        {
            this.errors = errors;
        }

        public int Count => errors.Count;

        public Collection<object> ReadToEnd()
        {
            var items = new Collection<object>();
            foreach (var error in errors.ReadAll())
            {
                items.Add(new PSObject(error));
            }
            return items;
        }
    }
}
