namespace Obrotro.VirtApp.Vda.Launcher
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resource()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Obrotro.VirtApp.Vda.Launcher.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string IDS_NAME_PRODUCT => ResourceManager.GetString("IDS_NAME_PRODUCT", resourceCulture);

        internal static string IDS_ERR_LAUNCHAPP => ResourceManager.GetString("IDS_ERR_LAUNCHAPP", resourceCulture);

        internal static string IDS_ERR_SYNCFAILED => ResourceManager.GetString("IDS_ERR_SYNCFAILED", resourceCulture);

        internal static string IDS_ERR_APPVNOTINSTALLED => ResourceManager.GetString("IDS_ERR_APPVNOTINSTALLED", resourceCulture);

        internal static string IDS_MSG_APPLAUNCH => ResourceManager.GetString("IDS_MSG_APPLAUNCH", resourceCulture);

        internal static string IDS_MSG_SEE_LOGS => ResourceManager.GetString("IDS_MSG_SEE_LOGS", resourceCulture);
    }
}
