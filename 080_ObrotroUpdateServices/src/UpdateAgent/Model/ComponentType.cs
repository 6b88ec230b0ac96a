using System;
using System.Runtime.Serialization;

namespace Obrotro.UpdateServices.UpdateAgent.Model
{
    /// <summary>
    /// Type of component managed by Obrotro Update Services
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// Unknown component
        /// </summary>
        [EnumMember]
        Unknown = 0,
        /// <summary>
        /// Virtual Desktop Agent
        /// </summary>
        [EnumMember]
        VDA = 1,

        /// <summary>
        /// Update agent
        /// </summary>
        [EnumMember]
        VUS = 2
        
    }
}
