// Stands in for the pipeline API of Windows PowerShell's System.Management.Automation
// (Runspace.CreatePipeline, Pipeline, PipelineStateInfo, PipelineReader), which the
// PowerShellStandard.Library reference assembly leaves out. It runs the commands through the
// PowerShell class on the given runspace.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            return new Pipeline(runspace);
        }
    }

    public sealed class Pipeline
    {
        private readonly PowerShell powerShell = PowerShell.Create();

        internal Pipeline(Runspace runspace)
        {
            powerShell.Runspace = runspace;
        }

        public CommandCollection Commands => powerShell.Commands.Commands;

        public PipelineStateInfo PipelineStateInfo => new PipelineStateInfo(
            powerShell.InvocationStateInfo.State == PSInvocationState.Failed ? PipelineState.Failed : PipelineState.Completed);

        public PipelineReader Error => new PipelineReader(powerShell.Streams.Error);

        public Collection<PSObject> Invoke()
        {
            return powerShell.Invoke();
        }
    }

    public sealed class PipelineStateInfo
    {
        internal PipelineStateInfo(PipelineState state)
        {
            State = state;
        }

        public PipelineState State { get; }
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
