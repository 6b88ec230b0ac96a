using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Represent the scope of a given token.
    /// </summary>
    public class VersionTokenScope
    {
        private readonly VersionTokenDecoder _decoder;

        internal readonly int Mask;

        internal VersionTokenScope(VersionTokenDecoder decoder, string shortName)
        {
            _decoder = decoder;
            ShortName = shortName;
            // Pre-incremented per decoder, so scopes take masks 1 to 4 in AvailableScopes order.
            Mask = ++(_decoder.NextScopeMask);
        }


        /// <summary>
        /// Whether this scope is selected in the decoder's supported versions.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _decoder.SupportedVersions.ScopeStorage[Mask];
            }
            set
            {
                // Writes the bit without raising any change notification.
                _decoder.SupportedVersions.ScopeStorage[Mask] = value;
            }
        }


        public string DisplayName
        {
            get
            {
                return ShortName;
            }
        }


        public string ShortName { get; }
    }
}
