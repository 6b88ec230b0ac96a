using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Obrotro.GroupPolicy.Utilities.Properties;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Provides a list of the versions for a given product (XP2, XA 6.0...).  
    /// </summary>
    public sealed class VersionTokenProduct : INotifyPropertyChanged
    {
        private readonly VersionTokenDecoder _decoder;

        /// <summary>
        /// Versions from 7.0 up get one entry per Windows edition, in windowsEditionList order.
        /// Older versions get a single entry with no edition, which reports as Both. Each entry
        /// takes the next version mask of the decoder, so this loop order fixes the bits.
        /// </summary>
        internal VersionTokenProduct(VersionTokenDecoder decoder,
                                     string shortName,
                                     IEnumerable<Version> versions,
                                     Collection<VersionTokenWindowsEdition> windowsEditionList)
        {
            _decoder = decoder;
            // Falls back to the short name when no ProductDisplayName_ resource exists.
            DisplayName = LookupDisplayName(shortName) ?? shortName;
            ShortName = shortName;
            var special_case_for_windows_support = new Version(7, 0);
            ProductVersions = new Collection<VersionTokenProductVersion>();
            foreach (var version in versions)
            {
                if (version >= special_case_for_windows_support)
                {
                    foreach (var windows_edition in windowsEditionList)
                    {
                        var pv = new VersionTokenProductVersion(_decoder, this, version, windows_edition);
                        ProductVersions.Add(pv);
                    }
                }
                else
                {
                    var pv = new VersionTokenProductVersion(_decoder, this, version, null);
                    ProductVersions.Add(pv);
                }
            }
        }


        /// <summary>
        /// Has no decoder and no versions. IsSelected then reads true, because All holds on an
        /// empty list.
        /// </summary>
        public VersionTokenProduct()
        {
            ProductVersions = new Collection<VersionTokenProductVersion>();
        }


        /// <summary>
        /// Ex: "XenApp"
        /// </summary>
        public string DisplayName { get; }


        /// <summary>
        /// Ex: "XA"
        /// </summary>
        public string ShortName { get; }


        /// <summary>
        /// True if all visible versions are selected, null if only some are, false otherwise.
        /// </summary>
        public bool? IsSelected
        {
            // Hidden versions count as selected, so a product with no visible versions reads true.
            get
            {
                // if all are visible and selected, then return true
                if (ProductVersions.All(pv => (!pv.IsVisible) || pv.IsSelected))
                {
                    return true;
                }

                // if not all are visible and selected, but some are then leave empty
                if (ProductVersions.Any(pv => pv.IsVisible && pv.IsSelected))
                {
                    return null;
                }

                return false;
            }

            set
            {
                // null, the checkbox's third state, is applied as false. Hidden versions are never
                // changed here.
                var selected_value = value.GetValueOrDefault();
                var last_value = IsSelected;

                // Unless user selects all/sometimes, flip the enable/disable on the individual versions.
                foreach (var version in ProductVersions)
                {
                    if (version.IsVisible)
                    {
                        version.IsSelected = selected_value;
                    }
                }

                //  Sept 2011: major changes in how the "OK" button of the product dialog works -- we need the OnPropertyChanged call to
                //  be made if and only if the user pressed that control.  
                //
                //  This customization requires the EditUserControl's property to be false until the user presses OK, and the dialog code
                //  to control this.  So, we need this ugly check to see if the information is being bound the first time -- 
                //  the same type of call happens when the user presses OK, and we only know the parent did press OK, not something
                //  else that resulted in the refresh of displayed data.
                if (last_value == value)
                {
                    // Each version that flips already raises both notifications from its own
                    // setter. This path also raises them when the value set equals the prior
                    // state, where the loop may flip nothing.
                    OnPropertyChanged(nameof(IsSelected));

                    /* generate a property change notification, so the "Configured:"
                    string at the top of the editor is updated... probably should
                    flip only one of the two messages, but there's not much overhead */
                    _decoder.OnPropertyChanged(nameof(VersionTokenDecoder.SupportedVersions));
                }
            }
        }


        /// <summary>
        /// True if any version of this product is visible.
        /// </summary>
        public bool IsVisible => ProductVersions.Any(pv => pv.IsVisible);


        /// <summary>
        /// For the UI to have access to what versions we support.
        /// </summary>
        public Collection<VersionTokenProductVersion> ProductVersions { get; }


        /// <summary>
        /// Lookup the display name from our resource localized files.
        /// 
        /// Ex: "ProductDisplayName_XA" gives "XenApp"
        /// 
        /// Forces use of Resources Class.Culture because Generic based colletion cannot work with the resource UICulture.
        /// </summary>
        /// <param name="shortName"></param>
        /// <returns></returns>
        private static string LookupDisplayName(string shortName)
        {
            // Returns null when the resource has no entry for this short name.
            return Resources.ResourceManager.GetString("ProductDisplayName_" + shortName, Resources.Culture);  
        }


        /// <summary>
        /// Must be public so that the UI can digest the metadata token.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
