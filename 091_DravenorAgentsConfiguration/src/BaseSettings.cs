/*
 * Base class for settings sections that keep their own copy of raw name-value setting records and
 * look values up by name. ProcessFromRawValues stores a clone of the incoming list, together with
 * the silent-refresh flag, under the section's own write lock. The string indexer then finds the
 * first record whose name matches and returns its value, or an empty string. Name and value are
 * pulled out by testing each record against a fixed set of setting types, and any other type
 * raises ArgumentException. Small helpers turn those strings into booleans, integers and process
 * names for subclasses, which may also override the processing hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravenor.Utilities.Extensions; 
using Dravenor.Utilities.Extensions.Threading;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System.Threading;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;

namespace Dravenor.Agents.Configuration
{
    public abstract class BaseSettings<T> where T: ICloneable
    {
        #region Fields
        private IList<T> _rawValues;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// A null list returns early and leaves the previous values and silent-refresh flag
        /// untouched. Otherwise the method stores what Clone() returns instead of the caller's list
        /// reference.
        /// </summary>
        public virtual void ProcessFromRawValues(IList<T> rawValues, bool isSilentRefresh = false)
        {
            using (AgentSettingsLock.GetWriteLock())
            {
                if (rawValues == null)
                {
                    return;
                }
                _rawValues = rawValues.Clone();                
                IsSilentRefreshInternal = isSilentRefresh;
            }
        }

        protected BaseSettings()
        {
            SettingsHelper = new SettingsHelper();
            // Each section gets its own lock, separate from the one in AgentSettings, so holding
            // one section's lock never blocks another section.
            AgentSettingsLock = new ReaderWriterLockSlim();
        }
        #endregion Constructors

        #region Global vars
        // A value of true ref. to the fact that the sync process is running silently in the background
        protected bool IsSilentRefreshInternal;
        protected readonly ReaderWriterLockSlim AgentSettingsLock;
        protected readonly SettingsHelper SettingsHelper;
        #endregion

        #region Properties
        /// <summary>
        /// Read under the section lock, so it pairs with the write of the flag in
        /// ProcessFromRawValues.
        /// </summary>
        protected bool IsSilentRefresh
        {
            get
            {
                using (AgentSettingsLock.GetReadLock())
                {
                    return IsSilentRefreshInternal;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Names are compared with ordinal, case-sensitive equality, and the first match wins.
        /// Example: for records A=1, B=2, A=3, this["A"] returns "1" and this["C"] returns an empty
        /// string. The same empty result comes back before any raw values have been processed. A
        /// record of an unsupported type makes GetName throw during the scan.
        /// </summary>
        protected string this[string paramName]
        {
            get
            {
                using (AgentSettingsLock.GetReadLock())
                {
                    if (_rawValues == null || _rawValues.All(s => GetName(s) != paramName))
                    {
                        return string.Empty;
                    }
                    return GetStringValue(_rawValues.FirstOrDefault(s  => GetName(s) == paramName));
                }                
            }
        }

        /// <summary>
        /// Each type test is followed by a cast through object, because C# does not allow a direct
        /// cast from an unconstrained type parameter to a class type. A null setting matches no
        /// test and ends in the ArgumentException.
        /// </summary>
        protected string GetStringValue(T setting)
        {
            if (setting is VUEMSystemUtilitiesSetting)
            {
                return ((VUEMSystemUtilitiesSetting)(object)setting).Value;
            }
            if (setting is VUEMSystemMonitoringSetting)
            {
                return ((VUEMSystemMonitoringSetting)(object)setting).Value;
            }
            if (setting is VUEMEnvironmentalSetting)
            {
                return ((VUEMEnvironmentalSetting)(object)setting).Value;
            }
            if (setting is VUEMUSVConfigurationSetting)
            {
                return ((VUEMUSVConfigurationSetting)(object)setting).Value;
            }
            if (setting is VUEMUPMConfigurationSetting)
            {
                return ((VUEMUPMConfigurationSetting)(object)setting).Value;
            }
            if (setting is VUEMPersonaConfigurationSetting)
            {
                return ((VUEMPersonaConfigurationSetting)(object)setting).Value;
            }
            if (setting is VUEMKioskSettings)
            {
                return ((VUEMKioskSettings)(object)setting).Value;
            }
            if (setting is VUEMAgentConfigurationSetting)
            {
                return ((VUEMAgentConfigurationSetting)(object)setting).Value;
            }
            if (setting is VUEMConfigurationSetting)
            {
                return ((VUEMConfigurationSetting)(object)setting).Value;
            }
            if (setting is WemAppLockerSetting)
            {
                return ((WemAppLockerSetting) (object) setting).Value;
            }
            throw new ArgumentException(@"Invalid setting object type");
        }

        /// <summary>
        /// Null or empty text gives false. Any other text goes through int.Parse, so a non-numeric
        /// value such as "yes" throws instead of returning false.
        /// </summary>
        protected bool GetBooleanValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // A value of 1 means true
            return MiscUtils.IntToBool(int.Parse(value));
        }

        /// <summary>
        /// Returns the parsed integer unchanged, with no unit conversion; anything that does not
        /// parse gives 0. Example: "30" gives 30, while "1.5" and "" give 0.
        /// </summary>
        protected int TryParseSeconds(string value)
        {
            int interval;

            if (!int.TryParse(value, out interval))
            {
                return 0;
            }
            return interval;
        }

        /// <summary>
        /// The check and the removal are both case-sensitive, and every occurrence is removed, not
        /// just a trailing one. Example: "notepad.exe" becomes "notepad", "NOTEPAD.EXE" is returned
        /// unchanged, and "a.exe.b.exe" becomes "a.b".
        /// </summary>
        protected string GetProcessShortName(string processName)
        {
            if (!processName.Contains(@".exe"))
            {
                return processName;
            }
            return processName.Replace(@".exe", string.Empty);
        }

        // By Default do nothing. Prcoess logic is implemented by the inhetiting class if needed
        public virtual void ProcessSavedValues() {}

        // By Default do nothing. Saved values update logic is implemented by the inhetiting class if needed
        public virtual void UpdateSavedValues() { }
        #endregion

        /// <summary>
        /// Uses the same type dispatch as GetStringValue, except that for WemAppLockerSetting the
        /// name comes from its Setting property. The indexer calls it for every record it scans.
        /// </summary>
        private static string GetName(T setting)
        {
            if (setting is VUEMSystemUtilitiesSetting)
            {
                return ((VUEMSystemUtilitiesSetting)(object)setting).Name;
            }
            if (setting is VUEMSystemMonitoringSetting)
            {
                return ((VUEMSystemMonitoringSetting)(object)setting).Name;
            }
            if (setting is VUEMEnvironmentalSetting)
            {
                return ((VUEMEnvironmentalSetting)(object)setting).Name;
            }
            if (setting is VUEMUSVConfigurationSetting)
            {
                return ((VUEMUSVConfigurationSetting)(object)setting).Name;
            }
            if (setting is VUEMUPMConfigurationSetting)
            {
                return ((VUEMUPMConfigurationSetting)(object)setting).Name;
            }
            if (setting is VUEMPersonaConfigurationSetting)
            {
                return ((VUEMPersonaConfigurationSetting)(object)setting).Name;
            }
            if (setting is VUEMKioskSettings)
            {
                return ((VUEMKioskSettings)(object)setting).Name;
            }
            if (setting is VUEMAgentConfigurationSetting)
            {
                return ((VUEMAgentConfigurationSetting)(object)setting).Name;
            }
            if (setting is VUEMConfigurationSetting)
            {
                return ((VUEMConfigurationSetting)(object)setting).Name;
            }
            if (setting is WemAppLockerSetting)
            {
                return ((WemAppLockerSetting)(object)setting).Setting;
            }
            throw new ArgumentException(@"Invalid setting object type");
        }
    }
}
