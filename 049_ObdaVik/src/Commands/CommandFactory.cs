/*
 * Maps a command request to a new command object and hands each command only the services it
 * needs. The factory keeps the three services it was built with and creates a fresh command on
 * every call.
 */
using System;
using ObdaVik.Services;
using Serilog;
using ShareFile.Client.Windows.Models.Types.ServiceCommands;

namespace ObdaVik.Commands
{
    public class CommandFactory : ICommandFactory
    {
        private readonly ILogger logger;
        private readonly IInstallerService installerService;
        private readonly IUpdateService updateService;

        public CommandFactory(ILogger logger, IInstallerService installerService, IUpdateService updateService)
        {
            this.logger = logger;
            this.installerService = installerService;
            this.updateService = updateService;
        }

        /// <summary>
        /// The switch reads request.CommandType, so a null request throws NullReferenceException.
        /// An install-upgrade request must also be the InstallUpgradeRequest subtype, because that
        /// command reads its canary version from it. Any other type value ends in
        /// ArgumentException.
        /// </summary>
        public ICommand GetCommand(CommandRequest request)
        {
            switch (request.CommandType)
            {
                case CommandType.UninstallSync:
                    return new UninstallSyncCommand(logger, installerService);
                case CommandType.InstallUpgrade:
                    if (!(request is InstallUpgradeRequest installUpgradeRequest))
                    {
                        throw new ArgumentException($"Invalid command object passed for {CommandType.InstallUpgrade} command type");
                    }

                    return new InstallUpgradeCommand(logger, updateService, installUpgradeRequest);
                default:
                    throw new ArgumentException($"Invalid command type passed: {request.CommandType}");
            }
        }
    }
}
