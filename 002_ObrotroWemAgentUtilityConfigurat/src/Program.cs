using CommandLine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace Obrotro.Wem.AgentUtility.Configuration
{
    class Program
    {
        /// <summary>
        /// The first argument names the verb. A parse error, or a help or version request, returns
        /// UNPARSED_COMMAND_LINE without running any executor.
        /// </summary>
        static int Main(string[] args)
        {
            return Parser.Default.ParseArguments<InstallOptions, UninstallOptions, SetupOptions, SystemConfigOptions, SwitchOptions, MfapOptions>(args)
                .MapResult(
                    (object opts) => Executor.Run(opts),
                    (IEnumerable<Error> errs) => Errors.UNPARSED_COMMAND_LINE);
        }
    }
}
