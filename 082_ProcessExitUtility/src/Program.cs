/*
 * Prints a banner with the assembly version. With no arguments it shows help and returns;
 * otherwise it parses the arguments into ProgramActions and runs its Main.
 */
using System;
using Dravenor.Utilities.Utils.CmdLineHelper;

namespace ProcessExitUtility
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("");
            Console.WriteLine("Graceful Process Exit Command Line Utility - By Contoso Software, Inc - Version " +
                              System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine("");

            ProgramActions action = new ProgramActions();
            if (args != null && args.Length > 0)
            {
                Arguments cmdLineArgs = new Arguments(args);
                action.CmdLine = cmdLineArgs;
            }
            else
            {
                ProgramActions.ShowHelp();
                return;
            }

            // ProgramActions.Main reads CmdLine, so it is only reached after CmdLine has been
            // assigned.
            action.Main();
        }
    }
}
