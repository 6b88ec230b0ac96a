namespace Dravenor.Common.Data.Monitoring
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class holds the data belonging to a user process
    /// </summary>
    [DataContract]
    public struct UserProcess : System.ICloneable
    {
        #region Properties

        /// <summary>
        /// Zero until assigned. The string members below stay null until assigned, including in
        /// default(UserProcess), so readers must allow for null.
        /// </summary>
        [DataMember]
        public long IdProcess { get; set; }

        /// <summary>
        /// Gets or sets the name of the process.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the file name of the process.
        /// </summary>
        /// <value>The file name.</value>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <value>The product.</value>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets the company.
        /// </summary>
        /// <value>The company.</value>
        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <value>The product version.</value>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        /// <value>The file version.</value>
        [DataMember]
        public string FileVersion { get; set; }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The copy shares its string references with this instance. Strings are immutable, so
            // setting a property on either one never alters the other. Callers must cast the
            // result back to UserProcess.
            return this.MemberwiseClone();
        }

        #endregion
    }
}
