using System;
using System.Diagnostics;
using System.Globalization;

namespace Obrotro.Cds.CdsUtilities.EventLogManagement
{
    public class EventDetails
    {
        private readonly long m_Id;
        private readonly Enum m_EnumVal;
        private readonly EventLogEntryType m_Type;
        private readonly DateTime m_Time;

        /// <summary>
        /// Gets the numerical representation of the event ID.
        /// </summary>
        public long Id
        {
            get
            {
                return m_Id;
            }
        }
        /// <summary>
        /// Gets the enumeration representation of the event ID.
        /// </summary>
        public Enum EnumVal
        {
            get
            {
                return m_EnumVal;
            }
        }
        /// <summary>
        /// Gets the EventLogEntryType representation of the event ID
        /// </summary>
        public EventLogEntryType EventType
        {
            get
            {
                return m_Type;
            }
        }

        public DateTime Time
        {
            get { return m_Time; }
        }

        /// <summary>
        /// Mutable and not copied, so the caller's array is shared with this object.
        /// </summary>
        public object[] Args { get; set; }

        public EventDetails(Enum enumVal, EventLogEntryType type, object[] args) :
            this(enumVal, type, args, DateTime.UtcNow)
        {
        }

        /// <summary>
        /// Internal overload so the detection time can be supplied, for example in tests. The
        /// public constructor stamps the current UTC time.
        /// </summary>
        internal EventDetails(Enum enumVal, EventLogEntryType type, object[] args, DateTime timeDetected)
        {
            m_EnumVal = enumVal;
            // The enum's underlying value is widened to long, so any integral enum type works. A
            // null enumVal gives 0 instead of throwing.
            m_Id = Convert.ToInt64(enumVal, CultureInfo.InvariantCulture);
            m_Type = type;
            m_Time = timeDetected;
            Args = args;
        }
    }
}
