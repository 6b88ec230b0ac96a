namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// Represents the advanced logging contract
    /// </summary>
    public interface ILoggerEx : ILogger
    {
        /// <summary>
        /// level uses LogParam.LogType; extra can carry any additional object with the message.
        /// </summary>
        void LogMessageEx(LogParam.LogType level, string message, object extra, string caller);
    }
}
