using System;

namespace Dravenor.Utilities.Common
{
    /// <summary>
    /// This class represents the advanced logging parameter for the ILoggerEx.cs
    /// </summary>
    public class LogParam : EventArgs
    {
        /// <summary>
        /// This enumeration represents the level of the logging being recorded:
        /// This allows to the customize the logging action when implementing the ILogger or ILoggerEx
        /// </summary>
        public enum LogType
        {            
            /// <summary>
            /// ILoggerEx takes these values as the level argument of LogMessageEx.
            /// </summary>
            Event,
            Warning,
            Exception,
            Verbose,
            Extra
        }
    }
}
