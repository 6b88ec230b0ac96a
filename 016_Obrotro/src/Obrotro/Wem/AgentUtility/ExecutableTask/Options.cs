/*
 * Holds the command-line options for one task run, bound by the CommandLine parser; all four are
 * required, so a missing one makes parsing fail.
 */
using CommandLine;
using System;

namespace Obrotro.Wem.AgentUtility.ExecutableTask
{
    public class Options
    {
        [Option('c', "checkSum", Required = true,
          HelpText = "The checksum of the executable file to run.")]
        public string CheckSum { get; set; }

        /// <summary>
        /// Expected as Base64; TaskRunner decodes it and expands environment variables before using
        /// it as the working directory.
        /// </summary>
        [Option('w', "workFolder", Required = true,
          HelpText = "The location where the executable file is set to run.")]
        public string WorkFolder { get; set; }

        /// <summary>
        /// Used as the key into the script extension table to build the script's file name.
        /// </summary>
        [Option('t', "type", Required = true,
          HelpText = "The file type.")]
        public string Type { get; set; }

        /// <summary>
        /// Only 1 enables the signature check; under LocalSystem any other value is raised to 1.
        /// </summary>
        [Option('s', "signature", Required = true,
          HelpText = "If applicable, verify the signature of the executable file.")]
        public int VerifySignature { get; set; }

    }
}
