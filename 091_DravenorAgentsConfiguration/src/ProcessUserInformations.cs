#region Using Directives

using System;

#endregion

namespace Dravenor.Agents.Configuration
{
    #region Definitions

    /// <summary>
    /// Class to hold informations of a process user
    /// </summary>
    [Serializable]
    public class ProcessUserInformations : ICloneable
    {
        #region Public Constructors

        /// <summary>
        /// Parameterless constructor kept so the type can be built by serializers and property
        /// initializers.
        /// </summary>
        public ProcessUserInformations() { }

        #endregion

        #region Properties

        /// <summary>
        /// The Windows user identifier
        /// </summary>
        public string UserSid { get; set; }

        /// <summary>
        /// Terminal services session identifier
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// Terminal services session Guid identifier
        /// </summary>
        public Guid SessionGuid { get; set; }
        #endregion

        #region ICloneable Methods

        /// <summary>
        /// Clone the object
        /// </summary>
        public object Clone()
        {
            // Shallow copy is enough here: the fields are a string, an int and a Guid, none of
            // which can be changed through the clone.
            return this.MemberwiseClone();
        }

        #endregion
    }

    #endregion
}
