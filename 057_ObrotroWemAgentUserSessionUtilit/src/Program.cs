/*
 * Parses the arguments as the filter verb and runs Executor when parsing succeeds; the Error
 * values become the process exit code, and parse errors give 1.
 */
using CommandLine;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal enum Error
    {
        NO_ERROR,
        UNPARSED_COMMAND_LINE,
        INVALID_OPTIONS,
        TASK_FAILED,
        UNHANDLED_EXCEPTION = 100
    }

    internal class Program
    {
        private static int Main(string[] args)
        {
            return Parser.Default.ParseArguments<FilterOptions>(args)
                .MapResult(
                    opts => Executor.Run(opts),
                    errs => (int)Error.UNPARSED_COMMAND_LINE
                );
        }
    }
}
