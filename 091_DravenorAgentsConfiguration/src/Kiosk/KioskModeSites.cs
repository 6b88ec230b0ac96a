/*
 * Turns kiosk settings records into a browser on/off flag and a list of WebSite entries.
 * ProcessSingleSetting is called once per record and dispatches on its Name. The enable-browser
 * record sets Enabled. The website-list record rebuilds SiteList from two pipe-separated strings:
 * Value holds the URL/flag entries, and Reserved01 holds display names matched to them by
 * position. Records with other names leave the state unchanged, and SiteList stays null until a
 * website-list record arrives.
 */
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System;
using System.Collections.Generic;

namespace Dravenor.Agents.Configuration.Kiosk
{
    public class KioskModeSites
    {
        #region Private member variables ...........................................

        /// <summary>
        /// Shared by both splits, which drop empty entries, so doubled, leading or trailing pipes
        /// never produce blank sites or names.
        /// </summary>
        private static readonly char[] _separator = new char[] { '|' };
        private List<WebSite> _sites;
        private bool _enabled;
        #endregion

        #region Default Constructor ................................................

        public KioskModeSites()
        {
        }

        #endregion
        #region Public properties ..................................................

        /// <summary>
        /// List of websites from setting
        /// </summary>
        public List<WebSite> SiteList
        {
            get
            {
                return _sites;
            }

            set
            {
                _sites = value;
            }
        }

        /// <summary>
        /// Usage of browser
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// Processes every setting
        /// </summary>
        /// <param name="setting">Setting to process</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            if (setting.Name == KioskModeConst.ENABLE_BROWSER)
            {
                // Only the flag is touched here; the site list is left as it was.
                Enabled = MiscUtils.StringToBool(setting.Value);
            }

            if (setting.Name == KioskModeConst.LIST_OF_WEBSITES)
            {
                // The whole list is replaced on each website-list record, so earlier entries are
                // not merged.
                SiteList = ConvertToNewFormat(setting);
            }
        }

        /// <summary>
        /// Converts the settings to the new format.
        /// Old format: URL|ENABLED|URL2|ENABLED2|...
        /// URL|EANBLED: string
        /// ENABLED: Bool
        /// New format: <see cref="WebSite"/>
        /// </summary>
        /// <param name="vuemKioskSetting"></param>
        private List<WebSite> ConvertToNewFormat(VUEMKioskSettings vuemKioskSetting)
        {
            // A missing Reserved01 yields an empty list even when Value holds entries, because the
            // names are split first and calling Split on null would throw.
            if (vuemKioskSetting.Reserved01 == null)
            {
                return new List<WebSite>();
            }

            string[] names = GetNameSettings(vuemKioskSetting);

            return ConvertToNewFormat(GetValueSettings(vuemKioskSetting), names);
        }

        /// <summary>
        /// Converts the settings to the new format.
        /// Old format: URL|ENABLED|URL2|ENABLED2|...
        /// URL|EANBLED: string
        /// ENABLED: Bool
        /// New format: <see cref="WebSite"/>
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="names"></param>
        private static List<WebSite> ConvertToNewFormat(string[] settings, string[] names)
        {
            List <WebSite> sites= new List<WebSite>();

            if (settings == null || settings.Length == 0)
            {
                return sites;
            }

            for (int i = 0; i < settings.Length; i++)
            {
                WebSite webSite = new WebSite();


                // Each entry ends in a one-character separator followed by a one-digit flag. For
                // example, "portal,1" gives Url "portal" and flag "1", which becomes 1 and then
                // true. "portal,0" gives false, and any nonzero digit gives true. The
                // second-to-last character is discarded whatever it is, and a non-numeric last
                // character makes Convert.ToInt16 throw FormatException.
                if (settings[i].Length > 2)
                {
                    webSite.Url = settings[i].Substring(0, settings[i].Length - 2);
                    webSite.IsEnabled = Convert.ToBoolean(Convert.ToInt16(settings[i].Substring(settings[i].Length - 1, 1)));
                }
                else
                {
                    // Entries of two characters or fewer are still added as empty, disabled sites,
                    // so later entries stay aligned with their names by index.
                    webSite.Url = String.Empty;
                    webSite.IsEnabled = false;
                }

                // With fewer names than entries, the extra sites keep a null Name; surplus names
                // are ignored.
                if (names.Length > i)
                {
                    webSite.Name = names[i];
                }

                sites.Add(webSite);
            }

            return sites;
        }
        private static string[] GetNameSettings(VUEMKioskSettings vuemKioskSetting)
        {
            return vuemKioskSetting.Reserved01.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string[] GetValueSettings(VUEMKioskSettings vuemKioskSetting)
        {
            string[] values;

            if (vuemKioskSetting.Value == null)
            {
                values = new string[0];
                return values;
            }
            
            values = vuemKioskSetting.Value.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
            return values;
        }

        #endregion
    }
}
