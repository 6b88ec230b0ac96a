using System;

namespace Dravenor.Agents.Configuration
{
    /// <summary>
    /// Represents a process which has been adjusted.
    /// This adjustment can either be the addition of a startup delay or an affinity or priority change
    /// </summary>
    [Serializable()]
    public class KnownAdjustedProcess
    {
        ///Holds the name of the process without extension
        public string ProcessName { get; set; }


        /// <summary>
        /// A timestamp when the process was adjusted
        /// </summary>
        public long AdjustementRecord { get; set; }

        /// <summary>
        /// When the history entry was recorded
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Memorize the informations of the process
        /// </summary>
        public ProcessFileInformations FileInformations { get; set; }

    }
}
