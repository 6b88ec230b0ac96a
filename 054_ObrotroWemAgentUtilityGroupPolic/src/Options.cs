/*
 * Declares the command-line options filled in by the CommandLine parser. Machine and user are in
 * separate sets, so a run targets either the local machine or one user. The input file is required
 * in either case.
 */
using CommandLine;

namespace Obrotro.Wem.AgentUtility.GroupPolicy
{
    public class Options
    {
        [Option('m', "machine", SetName = "machine", HelpText = "Apply group policies to local machine.", Required = true)]
        public bool Machine { get; set; }

        /// <summary>
        /// Expected to be a SID string; the executor upper-cases it and translates it to an account
        /// name.
        /// </summary>
        [Option('u', "user", SetName = "user", HelpText = "Apply group policies to user.", Required = true)]
        public string User { get; set; }

        [Option('f', "force", HelpText = "Force update group policies.")]
        public bool Force { get; set; }

        [Option('i', "input", HelpText = "Input group policy file.", Required = true)]
        public string Input { get; set; }

        [Option('p', "pause", HelpText = "Pause on start.")]
        public bool Pause { get; set; }
    }
}
