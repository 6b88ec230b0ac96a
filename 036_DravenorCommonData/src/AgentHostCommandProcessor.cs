/*
 * Looks up the processor registered for an agent host command in the supplied map and runs it on a
 * background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dravenor.Common.Data
{
    public sealed class AgentHostCommandProcessor
    {
        public AgentHostCommandProcessor(IDictionary<AgentHostCommand, ICommandProcessor> commandProcessors)
        {
            this.commandProcessors = commandProcessors;
        }

        public void ProcessCommand(AgentHostCommand command)
        {
            // An unregistered command throws here, before any task starts.
            if (!this.commandProcessors.ContainsKey(command))
            {
                throw new NotSupportedException(string.Format("Command {0} is not supported.", command));
            }
            // The task is not awaited, so exceptions from Process stay on the task and never reach
            // this caller.
            Task.Factory.StartNew(() => this.commandProcessors[command].Process());
        }

        private readonly IDictionary<AgentHostCommand, ICommandProcessor> commandProcessors;
    }
}
