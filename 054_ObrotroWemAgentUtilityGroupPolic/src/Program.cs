/*
 * Parses the command-line arguments into Options and runs a PolicyExecutor with them; its Run
 * result becomes the process exit code, and any parse error returns -1 without running anything.
 */
using CommandLine;
using System.Collections.Generic;

namespace Obrotro.Wem.AgentUtility.GroupPolicy
{
    class Program
    {
        static int Main(string[] args)
        {
            return Parser.Default.ParseArguments<Options>(args)
                .MapResult((Options opt) =>
                {
                    PolicyExecutor executor = new PolicyExecutor
                    {
                        CommandOptions = opt
                    };
                    return executor.Run();
                }, 
                (IEnumerable<Error> err) =>
                {
                    return -1;
                });
        }
    }
}
