/*
 * Builds the container the service resolves its parts from. It registers each interface against
 * its implementation on the shared default SimpleIoc instance. It creates the Serilog logger from
 * ILoggerSettings, writing to a single file with a size cap and a retained-file limit.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using ObdaVik.Commands;
using ObdaVik.Helpers;
using ObdaVik.Logger;
using ObdaVik.Services;
using GalaSoft.MvvmLight.Ioc;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using ShareFile.Client.Windows.Cbfs.Helpers;
using INetSparkleFactory = ObdaVik.Helpers.INetSparkleFactory;
using NetSparkleFactory = ObdaVik.Helpers.NetSparkleFactory;

namespace ObdaVik
{
    /// <summary>
    /// Register services to run in an IoC container and provide easy mechanism to access instances of the services.
    /// </summary>
    public class ServiceRegister
    {
        public SimpleIoc RegisterServices()
        {
            // The process-wide default container is filled and returned, so any code using
            // SimpleIoc.Default sees these registrations.
            var ioc = SimpleIoc.Default;

            ioc.Register<IConfigurationService, ConfigurationService>();
            ioc.Register<IFileSystem, FileSystem>();
            ioc.Register<ILoggerSettings, LoggerSettings>();
            // Registered as a factory rather than a type, so the logger is built from
            // ILoggerSettings at resolve time; Program resolves it before constructing the
            // service.
            ioc.Register<Serilog.ILogger>(() => GetLogger(ioc.GetInstance<ILoggerSettings>()));
            ioc.Register<IInstallerService, InstallerService>();
            ioc.Register<IServiceIpcServer, ServiceIpcServer>();
            ioc.Register<ICommandFactory, CommandFactory>();
            this.RegisterRegistryHelpers(ioc);
            ioc.Register<IProcessService, ProcessService>();
            ioc.Register<IUpdateService, UpdateService>();
            ioc.Register<ICleanUpService, CleanUpService>();
            ioc.Register<INetSparkleFactory, NetSparkleFactory>();

            return ioc;
        }

        private Serilog.ILogger GetLogger(ILoggerSettings loggerSettings)
        {
            // The path is the configured folder joined with the prefix plus ".log"; for example,
            // folder C:\Logs and prefix svc give C:\Logs\svc.log.
            var logPath = Path.Combine(loggerSettings.LogFolder, loggerSettings.LogFileNamePrefix + ".log");

            // The level switch is fixed at the configured LogLevel; the file is capped at
            // 1073741824 bytes (1 GiB) with a retained-file limit of 31.
            var serviceLogger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(new LoggingLevelSwitch(loggerSettings.LogLevel))
                .WriteTo.File(logPath,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824L,
                    retainedFileCountLimit: 31)
                .CreateLogger();

            return serviceLogger;
        }

        /// <summary>
        /// Registers the registry, environment and version helpers; RegisterServices calls it
        /// between the command factory and the process service.
        /// </summary>
        private void RegisterRegistryHelpers(SimpleIoc ioc)
        {
            ioc.Register<IRegistryHelper, RegistryHelper>();
            ioc.Register<IUpdateServiceRegistryWrapper, UpdateServiceRegistryWrapper>();
            ioc.Register<IEnvironmentHelper, EnvironmentHelper>();
            ioc.Register<IVersionHelper, VersionHelper>();
        }
    }
}
