/*
 * Holds one kiosk browser entry as filled in by KioskModeSites: its address, an optional display
 * name and whether the site is allowed.
 */
namespace Dravenor.Agents.Configuration.Kiosk
{
    public class WebSite
    {
        #region Private member variables ...........................................

        private string _url;
        private string _name;
        private bool _isEnabled;

        #endregion

        #region Default Constructor ................................................

        public WebSite()
        {
        }

        #endregion
        #region Public properties ..................................................

        /// <summary>
        /// Url of site
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }

            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// Name of the site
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
        /// Shows that the site is allowed in kiosk mode
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
            }
        }

        #endregion
        #region Public methods .......................................................

        public string GetCaption()
        {
            string caption = Name;
            // Falls back to Url when Name is null or empty, for example a site with no matching
            // name. Url can itself be empty for short entries, which gives an empty caption.
            if (string.IsNullOrEmpty(caption))
            {
                caption = Url;
            }

            return caption;
        }

        #endregion
    }
}
