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
            Extra,
            LineBreak,
            // The loggers name the same three levels in several ways.
            Info = Event,
            Normal = Event,
            CodeEvent = Event,
            CodeWarning = Warning,
            Error = Exception,
            ERROR = Exception,
            CodeException = Exception
        }

        public LogParam(LogType ltype, string msg, string codePath)
        {
            Ltype = ltype;
            Msg = msg;
            Obj = codePath;
        }

        public LogType Ltype { get; set; }

        public LogType LogLevel => Ltype;

        public string Msg { get; set; }

        /// <summary>
        /// The code path the entry comes from.
        /// </summary>
        public string Obj { get; set; }

        public object ExtraInfo { get; set; }
    }
}
