/*
 * Runs one parsed command: initializes shared process values, stores the options and debug flag,
 * creates the logger, then lets MainWorker pick and run the task and returns its exit code. An
 * exception is logged only if the logger already exists, and it yields UNHANDLED_EXCEPTION (100);
 * the logger is closed whenever it was created.
 */
using System;
using Dravenor.Utilities.Utils;

namespace Obrotro.Wem.Agent.UserSessionUtility
{
    internal class Executor
    {
        private static Logger _logger;

        public static int Run(object options)
        {
            try
            {
                GlobalValues.Initialize();
                GlobalValues.Options = options;

                if (options is BaseOptions baseOptions)
                {
                    GlobalValues.Debug = baseOptions.Debug;
                }

                _logger = new Logger();
                GlobalValues.Logger = _logger;

                using (var worker = new MainWorker())
                {
                    return worker.Main();
                }
            }
            catch (Exception ex)
            {
                _logger?.AddException(MiscUtils.GetCodePath(), ex.ToString());
            }
            finally
            {
                _logger?.CloseLogger();
            }

            return (int)Error.UNHANDLED_EXCEPTION;
        }
    }
}
