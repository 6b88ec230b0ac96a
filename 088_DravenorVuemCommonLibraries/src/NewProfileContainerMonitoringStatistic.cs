/*
 * Holds disk status entries keyed by string, in a dictionary the constructor creates empty. Clone
 * is shallow, so the copy shares the same dictionary, and a change made through either object
 * shows in the other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dravenor.Vuem.Common.Libraries
{
    public class NewProfileContainerMonitoringStatistic : ICloneable
    {
        [DataMember]
        public Dictionary<string, Dravenor.Vuem.Common.Libraries.DiskStatus> diskstatus;

        public NewProfileContainerMonitoringStatistic()
        {
            this.diskstatus = new Dictionary<string, Dravenor.Vuem.Common.Libraries.DiskStatus>();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }


    }
}
