/*
 * Parses the process command line into Options and, on success, hands them to a TaskRunner whose
 * Run result becomes the process exit code; a parse failure exits with -1.
 */
using System;
using System.Collections.Generic;
using CommandLine;
using Obrotro.Wem.AgentUtility.ExecutableTask;

namespace ExecutableTaskUtility
{
    class Program
    {
        static int Main(string[] args)
        {
            // The raw command line is split on single spaces, so the program path reaches the
            // parser as the first token.
            var cmdLine = Environment.CommandLine.Split(' ');
            var result = Parser.Default.ParseArguments<Options>(cmdLine)
              .MapResult(
                (Options opt) =>
                {

                    TaskRunner taskRunner = new TaskRunner();
                    taskRunner.CommandOptions = opt;
                    return taskRunner.Run();
                },
                (IEnumerable<Error> err) =>
                {
                    
                    return -1;
                });

            return result;
        }
    }
}
