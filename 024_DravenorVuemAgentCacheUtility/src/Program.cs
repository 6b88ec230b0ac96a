/*
 * Entry point that prints a banner with the assembly version, then shows the help text when there
 * are no arguments, or passes the parsed arguments to ProgramActions.
 */
using Dravenor.Utilities.Utils.CmdLineHelper;
using System;
using System.Reflection;

namespace Dravenor.Vuem.AgentCacheUtility
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("");
            Console.WriteLine("Obrotro Workspace Environment Management Agent Cache Management Utility - By Obrotro Systems, Inc - Version " + Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("");

            var action = new ProgramActions();
            // With no arguments the process ends with exit code 0 after the help text, because
            // ProgramActions.Main never runs.
            if (args == null || args.Length == 0)
            {
                ProgramActions.ShowHelp();
                return;
            }

            var cmdLine = new Arguments(args);
            action.CmdLine = cmdLine;
            action.Main();
        }
    }
}
