/*
 * Flat record describing one agent device for a site, keyed by IdAgent through [Key].
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Obrotro.Wem.DBSync.Common.Data.Cache
{
public class VUEMAgentDbItem
     {

        [Key]
        public long IdAgent { get; set; }

        public long IdSite { get; set; }

        public string DeviceName { get; set; }

        public string DeviceModel { get; set; }

        public string HardwareId { get; set; }

        public string OperatingSystem { get; set; }

        /// <summary>
        /// LastIpAddress and AgentVersion are free strings with no format check.
        /// </summary>
        public string LastIpAddress { get; set; }

        /// <summary>
        /// LastInstanceGuid and LastConnection are nullable, so a record can exist with no recorded
        /// instance or connection, while the non-nullable value fields default to zero.
        /// </summary>
        public Guid? LastInstanceGuid { get; set; }

        public DateTime? LastConnection { get; set; }

        public string AgentVersion { get; set; }

        public string ExtraInfos01 { get; set; }

        public long RevisionId { get; set; }

        public string Reserved01 { get; set; }
    }
}
