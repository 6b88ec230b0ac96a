namespace Obrotro.VirtApp.Vda.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class represents most of the information known in a AppVPackage.
    /// </summary>
    [CLSCompliant(true)]
    public class AppVEntity
    {
        /// <summary>
        /// Gets or sets the optional metadata.
        /// </summary>
        /// <value>
        /// The optional metadata.
        /// </value>
        public List<KeyValuePair<string, string>> OptionalMetadata { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppVEntity" /> class.
        /// </summary>
        public AppVEntity()
        {
            this.OptionalMetadata = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Gets the meta value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>return the value in the optional metadata, return string.Empty if it does not exist.</returns>
        public string GetMetaValue(string key)
        {
            // SingleOrDefault throws InvalidOperationException if two entries share a key,
            // ignoring case, so keys must stay unique.
            KeyValuePair<string, string> pair = this.OptionalMetadata.SingleOrDefault(exists => exists.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            // A missing key and a stored default pair both yield an empty string; a stored empty
            // value is indistinguishable from absence.
            return pair.Equals(default(KeyValuePair<string, string>)) ? string.Empty : pair.Value;
        }
    } 
}
