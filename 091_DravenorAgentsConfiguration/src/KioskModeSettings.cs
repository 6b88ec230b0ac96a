using System.Collections.Generic;
using Dravenor.Agents.Configuration.Kiosk;
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Extensions;
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// The kiosk mode agent settings for server configuration.
    /// </summary>
    public class KioskModeSettings : BaseSettings<VUEMKioskSettings>
    {
        private bool _enabled;

        /// <summary>
        /// A common list of raw values the agent will need to implement.
        /// </summary>
        public IList<VUEMKioskSettings> RawValues;

        /// <summary>
        /// Enables or gets the kiosk mode state.
        /// </summary>
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        /// <summary>
        /// Contains general settings.
        /// </summary>
        public readonly KioskModeGeneralSettings General;

        /// <summary>
        /// Contains preferences for launching a specific process when Kiosk Mode starts/exits.
        /// </summary>
        public readonly KioskModeProcessLauncherSettings ProcessLauncher;

        /// <summary>
        /// Contains preferences for specific kiosk mode websites assigned to use Kiosk Mode.
        /// </summary>
        public readonly KioskModeSites Sites;

        /// <summary>
        /// Tools settings.
        /// </summary>
        public readonly KioskModeToolsSettings Tools;

        /// <summary>
        /// Contains advanced kiosk mode settings.
        /// </summary>
        public readonly KioskModeAdvancedSettings Advanced;

        /// <summary>
        /// Contains settings for administration mode options.
        /// </summary>
        public readonly KioskModeAdministrationSettings Administration;

        /// <summary>
        /// Contains settings for power saving related options.
        /// </summary>
        public readonly KioskModePowerSettings Power;

        /// <summary>
        /// The autologon settings.
        /// </summary>
        public readonly KioskAutologonSettings Autologon;

        /// <summary>
        /// The desktop mode settings.
        /// </summary>
        public readonly KioskDesktopModeSettings DesktopMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="KioskModeSettings"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public KioskModeSettings(ILogger logger)
        {
            // Every group is created once here and the fields are readonly, so each refresh
            // updates the same objects and values not sent in a batch keep their old ones.
            General = new KioskModeGeneralSettings();
            ProcessLauncher = new KioskModeProcessLauncherSettings();
            Sites = new KioskModeSites();
            Tools = new KioskModeToolsSettings(logger);
            Advanced = new KioskModeAdvancedSettings();
            Administration = new KioskModeAdministrationSettings();
            Power = new KioskModePowerSettings();
            Autologon = new KioskAutologonSettings();
            DesktopMode = new KioskDesktopModeSettings();
        }

        /// <summary>
        /// Processes the server values.
        /// </summary>
        /// <param name="rawValues">The raw values.</param>
        /// <param name="isSilentRefresh">If true, pop-ups won't be thrown for non-critical settings changes.</param>
        public override void ProcessFromRawValues(IList<VUEMKioskSettings> rawValues, bool isSilentRefresh = false)
        {
            // The whole batch is applied under the shared write lock, so readers holding the read
            // lock never see one group updated and another not.
            using (AgentSettingsLock.GetWriteLock())
            {
                // A null list is a no-op: nothing is reset and the silent-refresh flag is left as
                // it was.
                if (rawValues == null)
                {
                    return;
                }

                // The silent flag is set before any setting is applied, so change handling reached
                // during this batch sees the current mode.
                IsSilentRefreshInternal = isSilentRefresh;

                // Iterating over a clone keeps the loop safe if the caller's list changes during
                // processing.
                foreach (var setting in rawValues.Clone())
                {
                    ProcessSingleSetting(setting);
                }
            }
        }

        /// <summary>
        /// Processes the single setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        private void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            // General Settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_GENERAL))
            {
                // Names are routed by prefix and the first match wins, so a prefix that is the
                // start of another must come after it, or its settings would go to the wrong
                // group.
                General.ProcessSingleSetting(setting);
                return;
            }

            // Process launcher settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_PROCESSLAUNCHER))
            {
                ProcessLauncher.ProcessSingleSetting(setting);
                return;
            }

            // Sites peferences.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_SITELIST))
            {
                Sites.ProcessSingleSetting(setting);
                return;
            }

            // Tools settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_ALLOWEDAPPLICATIONS))
            {
                Tools.ProcessSingleSetting(setting);
                return;
            }

            // Advanced settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_ADVANCED))
            {
                Advanced.ProcessSingleSetting(setting);
                return;
            }

            // Administration settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_ADMINISTRATION))
            {
                Administration.ProcessSingleSetting(setting);
                return;
            }

            // Power settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_POWER))
            {
                Power.ProcessSingleSetting(setting);
                return;
            }

            // Autologon settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_AUTOLOGON))
            {
                Autologon.ProcessSingleSetting(setting);
                return;
            }

            // Desktop mode settings.
            if (setting.Name.StartsWith(KioskModeRawConstants.SUFFIX_DESKTOP_MODE) || setting.Name == KioskModeRawConstants.ENABLE_DESKTOP_BACKGROUND_IMAGE)
            {
                DesktopMode.ProcessSingleSetting(setting);
                return;
            }

            // Kiosk mode state.
            if (setting.Name == KioskModeRawConstants.ENABLED)
            {
                Enabled = MiscUtils.StringToBool(setting.Value);
            }
        }
    }
}
