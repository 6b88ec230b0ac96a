namespace Dravenor.Agents.Configuration.Settings
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dravenor.Vuem.Common.Libraries;

    #endregion

    /// <summary>
    /// Class to get affinity values from the database
    /// </summary>
    public class Affinity : BaseSettings<VUEMSystemUtilitiesSetting>
    {
        #region Private Variables

        private readonly object _mLock = new object();

        private readonly IDictionary<string, int> _mProcessAffinityList = new Dictionary<string, int>();

        #endregion

        #region Public Constructors

        public Affinity() { }

        #endregion

        #region Properties

        /// <summary>
        /// Return true if the process affinity should be managed
        /// </summary>
        public bool ProcessAffinityEnabled => GetBooleanValue(this["ProcessAffinityEnabled"]);

        /// <summary>
        /// Return the list of values used to determine to set an affinity for specific applications
        /// </summary>
        public string ProcessAffinityListStringValue => this["ProcessAffinityControlList"];

        /// <summary>
        /// Return the list of values used to determine to set an affinity for specific applications
        /// </summary>
        public IDictionary<string, int> ProcessAffinityList
        {
            get
            {
                lock (_mLock)
                {
                    // The cached dictionary is rebuilt on every read under the lock, so it always
                    // reflects the current setting string.
                    _mProcessAffinityList.Clear();
                    var processAffinityListString = this.ProcessAffinityListStringValue;
                    // Format is "name,number;name,number"; for example "app.exe,3;other.exe,1"
                    // gives app.exe→3 and other.exe→1. Names are lower-cased.
                    if (processAffinityListString.Length > 0)
                    {
                        // Where skips a name already added, so the first entry of a duplicate name
                        // wins; a part without a comma or a non-numeric number throws.
                        foreach (
                            var processAffinityConfigSplited in
                                processAffinityListString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(
                                    processAffinityConfig => processAffinityConfig.Split(',')).Where(
                                        processAffinityConfigSplited => !_mProcessAffinityList.ContainsKey(processAffinityConfigSplited[0].ToLower())))
                        {
                            _mProcessAffinityList.Add(processAffinityConfigSplited[0].ToLower(),
                                int.Parse(processAffinityConfigSplited[1]));
                        }
                    }
                    // Returns a copy, so the next read's clear and refill does not touch it.
                    return new Dictionary<string, int>(_mProcessAffinityList);
                }
            }
        }
        #endregion
    }
}
