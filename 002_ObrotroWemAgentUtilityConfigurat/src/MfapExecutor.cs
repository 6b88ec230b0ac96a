using System;

namespace Obrotro.Wem.AgentUtility.Configuration
{
    /// <summary>
    /// Executor for the mfap verb. Nothing in the sources says what the task does, so it runs no
    /// task and answers as Executor.Run does for options it has no executor for.
    /// </summary>
    class MfapExecutor
    {
        public static int Run(MfapOptions options)
        {
            Logger.LogWarning("No mfap task available.", nameof(Run));
            Console.WriteLine();
            Console.WriteLine("Unsupported command line options.");
            return Errors.NO_EXECUTOR;
        }
    }
}
