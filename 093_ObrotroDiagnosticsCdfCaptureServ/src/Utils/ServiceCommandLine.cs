using System;

namespace Obrotro.Diagnostics.CdfCaptureService.Utils
{
    /// <summary>
    /// Service command line?
    /// </summary>
    internal class ServiceCommandLine : CommandLine
    {
        /// <summary>
        /// A single process-wide instance. Install helpers read Other from it, so it must be parsed
        /// before they build arguments.
        /// </summary>
        public static readonly ServiceCommandLine Instance = new ServiceCommandLine();
        /// <summary>
        /// Gets a value indicating whether the request type is Install.
        /// </summary>
        /// <value>
        /// true if this instance is Install; otherwise, false.
        /// </value>
        public bool IsInstall { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the request type is Uninstall.
        /// </summary>
        /// <value>
        /// true if this instance is Uninstall; otherwise, false.
        /// </value>
        public bool IsUninstall { get; private set; }

        /// <summary>
        /// If true, the service is not run as a console.
        /// </summary>
        public bool NoConsole { get; private set; }

        /// <summary>
        /// True if we should pause the service until we've attached the debugger.
        /// </summary>
        public bool IsPause { get; private set; }

        /// <summary>
        /// True if we should flush.
        /// </summary>
        public bool IsFlush { get; private set; }

        /// <summary>
        /// True if we should rotate.
        /// </summary>
        public bool IsRotate { get; private set; }

        /// <summary>
        /// True if we should apply config.
        /// </summary>
        public bool IsApplyConfig { get; private set; }

        /// <summary>
        /// True if we should stop.
        /// </summary>
        public bool IsStop { get; private set; }

        /// <summary>
        /// Any other switches? To be passed to InstallUtil.
        /// </summary>
        public string Other { get; private set; }

        private ServiceCommandLine()
        {
            Other = string.Empty;
        }

        #region CommandLine override
        protected override bool ProcessSwitch(string nakedArg)
        {
            Boolean boolValue;
            // Install and Uninstall take a boolean value, while the other switches are bare
            // keywords. Setting both install flags is not rejected here.
            if (CommandLineHelper.TryGetBooleanSwitchValue(nakedArg, "Install", 1, out boolValue, false))
            {
                IsInstall = boolValue;
            }
            else if (CommandLineHelper.TryGetBooleanSwitchValue(nakedArg, "Uninstall", 1, out boolValue, false))
            {
                IsUninstall = boolValue;
            }
            else if (CommandLineHelper.IsKeyword(nakedArg, "NoConsole"))
            {
                NoConsole = true;
            }
            else if (CommandLineHelper.IsKeyword(nakedArg, "Pause"))
            {
                IsPause = true;
            }
            else if (CommandLineHelper.IsKeyword(nakedArg, "Flush"))
            {
                IsFlush = true;
            }
            else if (CommandLineHelper.IsKeyword(nakedArg, "Rotate"))
            {
                IsRotate = true;
            }
            else if(CommandLineHelper.IsKeyword(nakedArg, "ApplyConfig"))
            {
                IsApplyConfig = true;
            }
            else if (CommandLineHelper.IsKeyword(nakedArg, "Stop"))
            {
                IsStop = true;
            }
            else if (!base.ProcessSwitch(nakedArg))
            {
                // For "x=a=b", RemoveEmptyEntries drops only empty pieces, so only "a" is kept. A
                // bare "=" would leave parts empty and make parts[0] throw.
                var parts = nakedArg.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                Other = Other + " /" + parts[0];
                if (parts.Length > 1)
                {
                    if(parts[1].Contains(" "))
                    {
                        Other = Other + "=\"" + parts[1] + "\"";
                    }
                    else
                    {
                        Other = Other + "=" + parts[1];
                    }
                }
            }
            // Always returns true, so no switch is ever reported as unrecognised.
            return true;
        }
        #endregion
    }
}
