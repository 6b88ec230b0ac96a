namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// Represents the basic logging contract
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// codePath identifies where in the code the log entry comes from.
        /// </summary>
        void AddException(string codePath, string message);
        void AddEvent(string codePath, string message);
        void AddWarning(string codePath, string message);
        /// <summary>
        /// InitLog is declared with no arguments and no return value.
        /// </summary>
        void InitLog();
    }
}
