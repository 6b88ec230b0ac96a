using System.ComponentModel;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Obrotro.GroupPolicy.Utilities.Properties;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Managed wrapper around specific version table entries.  Useful for data binding.
    /// </summary>
    public sealed class VersionTokenProductVersion : INotifyPropertyChanged
    {
        private readonly VersionTokenDecoder _decoder;

        private readonly VersionTokenWindowsEdition _windowEdition;

        private readonly int _mask;

        internal VersionTokenProductVersion(VersionTokenDecoder decoder, 
                                            VersionTokenProduct product,
                                            Version version,
                                            VersionTokenWindowsEdition windowsEdition)
        {
            _decoder = decoder;
            Product = product;
            _windowEdition = windowsEdition;
            Version = version;
            // Pre-incremented, so the first version of a decoder gets mask 1. The same mask
            // indexes both SupportedVersions and VisibleVersions.
            _mask = ++(_decoder.NextVersionMask);
        }


        /// <summary>
        /// Which product does this version belong to?
        /// </summary>
        public VersionTokenProduct Product { get; }

        /// <summary>
        /// Which Windows editions does this belong to (MultiSession, SingleSession, Both)?
        /// </summary>
        public VersionTokenWindowsEdition WindowsEdition => _windowEdition ?? new VersionTokenWindowsEdition(WindowsEditionType.Both);


        /// <summary>
        /// Version to show in UI dialog, displayed as "6.0"
        /// </summary>
        internal Version Version { get; set; }


        /// <summary>
        /// Verion to display in UI dialog along with product name:  "8.0 Server OS, 8.0 Desktop OS"
        /// </summary>
        public string DisplayVersion
        {
            get
            {
                // Built from Major.Minor, so 7.20 looks up "7.20"; InternalVersion entries must be
                // written the same way.
                string external_version = $"{Version.Major}.{Version.Minor}";
                string os;

                if (Version.Major == 5 && Version.Minor == 6)
                {
                    os = Resources.EditionFeaturePack;
                }
                else if (Version.Major == 6)
                {
                    os = Resources.ProductDisplayName_XA;
                }
                else
                {
                    // First throws when no release has this internal version. For example, 7.20 is
                    // shown as "1811" and 5.2 as "5.5".
                    var release_info = ReleaseInfo.CvadReleases.First(r => r.InternalVersion == external_version);
                    external_version = release_info.ExternalVersion;
                    // A version without an edition is not "MS", so it gets the desktop or
                    // single-session label.
                    var edition = _windowEdition != null ? _windowEdition.ShortName : string.Empty;

                    // Releases up to 7.18 use the server/desktop labels; later ones use
                    // multi-/single-session.
                    if (Version.Minor <= 18)
                    {
                        os = edition == "MS" ? Resources.EditionServerOS : Resources.EditionDesktopOS;
                    }
                    else
                    {
                        os = edition == "MS" ? Resources.EditionMultiSession : Resources.EditionSingleSession;
                    }
                }

                return Resources.VersionDisplayName(external_version, os);
            }
        }


        /// <summary>
        /// Must be public so that UI can flip our checkbox
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _decoder.SupportedVersions.VersionStorage[_mask];
            }
            set
            {
                // Skip the write and all notifications when the bit already holds the value.
                if (_decoder.SupportedVersions.VersionStorage[_mask] == value)
                {
                    return;
                }
                _decoder.SupportedVersions.VersionStorage[_mask] = value;
                OnPropertyChanged(nameof(IsSelected));
                Product.OnPropertyChanged(nameof(VersionTokenProduct.IsSelected));

                //  also notify the file of properties we have updated this collection
                _decoder.OnPropertyChanged(nameof(VersionTokenDecoder.SupportedVersions));
            }
        }


        /// <summary>
        /// True if this version is among the decoder's visible versions.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // Read-only; visibility comes from the token the decoder was given.
                return _decoder.VisibleVersions.VersionStorage[_mask];
            }
        }


        /// <summary>
        /// UI event utility.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
