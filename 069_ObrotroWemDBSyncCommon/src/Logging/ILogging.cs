namespace Obrotro.Wem.DBSync.Common.Logging
{
    using System.Threading.Tasks;

    /// <summary>
    /// Logging contract with an awaitable and a blocking variant that share the same parameters.
    /// </summary>
    public interface ILogging
    {
        /// <summary>
        /// Log the message async.
        /// Usage recommandation: make use of this method only in UWP XAML applications.
        /// </summary>
        /// <param name="level">The LogLevel of the log entry.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the calling method.</param>
        Task LogAsync(LogLevel level, object message, string caller);

        /// <summary>
        /// Log the message sync.
        /// Caution about deadlock risk: do not use this method with await statement.
        /// </summary>
        /// <param name="level">The LogLevel of the log entry.</param>
        /// <param name="message">The message to log.</param>
        /// <param name="caller">The name of the calling method.</param>
        void Log(LogLevel level, object message, string caller);
    }

    /// <summary>
    /// Severity order rises from Debug to Error, so numeric comparison can filter by minimum level.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Value zero, and therefore the default LogLevel when none is set.
        /// </summary>
        Debug,

        /// <summary>
        /// Progress steps of a running task.
        /// </summary>
        Progress,

        Info,

        /// <summary>
        /// Milestones of a task, such as its start and its end.
        /// </summary>
        Important,

        Warning,

        Error,
    }
}
