using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using System;
using System.Diagnostics;

namespace Dravenor.Agents.Configuration.Kiosk
{
    /// <summary>
    /// One launchable tool parsed from the kiosk tool setting. It logs its own start failures
    /// through the logger it is given.
    /// </summary>
    public class ToolDescription
    {
        #region Private member variables ...........................................

        private string _args;

        private readonly ILogger _logger;
        private string _name;
        private string _path;
        private bool _enabled;
        private bool _autoLaunch;
        private bool _maximized;

        #endregion

        #region Default Constructor ................................................

        public ToolDescription(ILogger logger)
        {
            _logger = logger;
        }

        #endregion

        #region Public properties ..................................................
        /// <summary>
        /// Name of the tool
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Path of the tool
        /// </summary>
        public string FilePath
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }

        /// <summary>
        /// Startup arguments of the tool
        /// </summary>
        public string Args
        {
            get
            {
                // Never returns null, so the value can be used directly as process arguments.
                if (_args == null)
                {
                    return string.Empty;
                }
                return _args;
            }

            set
            {
                _args = value;
            }
        }

        /// <summary>
        /// Usage of the Tool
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
        /// The tool should be auto-launched
        /// </summary>
        public bool AutoLaunch
        {
            get
            {
                return _autoLaunch;
            }

            set
            {
                _autoLaunch = value;
            }
        }

        /// <summary>
        /// In case the tool has a UI, the UI should be maximized
        /// </summary>
        public bool Maximized
        {
            get
            {
                return _maximized;
            }

            set
            {
                _maximized = value;
            }
        }
        #endregion

        #region Public methods .......................................................
        /// <summary>
        /// Starts the tool
        /// </summary>
        /// <returns>TRUE in case of success - FALSE otherwise</returns>
        public bool Start()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FilePath);
            if (Maximized)
            {
                startInfo.WindowStyle = ProcessWindowStyle.Maximized;
            }
            // Args is passed as it is, so braces in it reach the tool unchanged.
            startInfo.Arguments = Args;
            try
            {
                Process.Start(startInfo);
                return true;
            }
            catch (Exception e)
            {
                // A failed start is logged with the path and the exception, and the method returns
                // false instead of throwing.
                _logger.AddEvent(MiscUtils.GetCodePath(), string.Format(DravenorAgentsConfigurationStringValues.ToolCantBeStarted, FilePath, e));
                return false;
            }
        }
        #endregion

    }
}
