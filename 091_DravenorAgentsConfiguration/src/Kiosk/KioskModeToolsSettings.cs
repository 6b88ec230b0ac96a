/*
 * Builds the kiosk tool configuration from settings records: an enable flag and a list of
 * ToolDescription objects parsed from one string. ProcessSingleSetting dispatches on the record
 * Name. The tools-parameters record is split on '&' into tool entries, and each entry is split on
 * '|' into six fields. Each time that record is parsed, the class also records whether its string
 * differs from the previous one and exposes the result through RecentlyChanged.
 */
using System.Collections.Generic;
using Dravenor.Utilities.Utils;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Kiosk
{
    public class KioskModeToolsSettings
    {
        #region Private member variables ...........................................

        //An object where errors are going to be logged
        private readonly ILogger _logger;


        private bool _enabled;
        /// <summary>
        /// Last tools string seen, initially null. A first record with a null Value therefore
        /// compares equal and clears RecentlyChanged, while any non-null first value sets it.
        /// </summary>
        private string _oldSetting;
        //Holds the information on whether the setting has changed or not
        private bool _recentlyChanged;

        //A List of Tools
        private List<ToolDescription> _tools;
        /// <summary>
        /// Separates whole tool entries; the fields inside one entry are separated by '|' in
        /// CreateTool.
        /// </summary>
        private char _separator = '&';

        #endregion

        #region Public properties ..................................................

        public KioskModeToolsSettings(ILogger logger)
        {
            _logger = logger;
            // Starts true, so the state counts as changed before any tools record has been
            // compared.
            RecentlyChanged = true;
        }
        /// <summary>
        /// Usage of Tools
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// TRUE if since the last configuration change this setting has changed - FALSE otherwise
        /// </summary>
        public bool RecentlyChanged
        {
            get { return _recentlyChanged; }
            set { _recentlyChanged = value; }
        }

        /// <summary>
        /// The list of tools, empty if none were set
        /// </summary>
        public List<ToolDescription> ToolList
        {
            get
            {
                // Created lazily so ToolList never returns null. SetToolList swaps in a new
                // instance, so a list reference obtained earlier is not updated.
                if (_tools == null)
                {
                    _tools = new List<ToolDescription>();
                }
                return _tools;
            }
        }

        private void SetToolList(List<ToolDescription> toolList)
        {
            _tools = toolList;

        }
    
        #endregion

        #region Public methods ...................................................
        /// <summary>
        /// Processes every setting
        /// </summary>
        /// <param name="setting">Setting to process</param>
        public void ProcessSingleSetting(VUEMKioskSettings setting)
        {
            switch (setting.Name)
            {
                case KioskModeConst.ENABLE_TOOLS:
                    Enabled = MiscUtils.StringToBool(setting.Value);
                    break;
                case KioskModeConst.TOOLS_PARAMETERS:
                    // The parsed list replaces the previous one entirely, including with an empty
                    // list.
                    SetToolList(ToolsListFromString(setting));
                    break;
            }
        }

        #endregion

        #region Private methods .......................................................

        private List<ToolDescription> ToolsListFromString(VUEMKioskSettings setting)
        {
            // The comparison runs before the empty check, so clearing the string to empty still
            // counts as a change.
            if (_oldSetting != setting.Value)
            {
                RecentlyChanged = true;
                _oldSetting = setting.Value;
            }
            else
            {
                RecentlyChanged = false;
            }

            //Just empty settings
            if (string.IsNullOrEmpty(setting.Value))
            {
                return new List<ToolDescription>();
            }

            List<ToolDescription> toolList = new List<ToolDescription>();

            string[] stringList = setting.Value.Split(_separator);
            foreach (string text in stringList)
            {
                // Empty pieces from doubled, leading or trailing '&' are skipped.
                if (!string.IsNullOrEmpty(text))
                {
                    ToolDescription tool = CreateTool(text);

                    // Entries without exactly six fields come back null and are dropped without
                    // any log entry.
                    if (tool != null)
                    {
                        toolList.Add(tool);
                    }
                }
            }

            return toolList;
        }

        /// <summary>
        /// Creates a new tool from a string.
        /// Format like this:
        /// 
        /// FriendlyName|Path|Args|Enabled|AutoLaunc|IsMaximized
        /// </summary>
        /// <param name="tool"></param>
        /// <returns></returns>
        private ToolDescription CreateTool(string tool)
        {
            string[] properties = tool.Split('|');

            // For example, "Tool|tool.exe||1|0|1" splits into six fields with empty Args. A '|'
            // inside the arguments would produce seven fields and drop the tool.
            if (properties.Length != 6)
            {
                return null;
            }

            return new ToolDescription(_logger)
            {
                Name = properties[0],
                FilePath = properties[1],
                Args = properties[2],
                Enabled = MiscUtils.StringToBool(properties[3]),
                AutoLaunch = MiscUtils.StringToBool(properties[4]),
                Maximized = MiscUtils.StringToBool(properties[5]),
            };
        }


        #endregion
    }
}
