namespace CFSendTo.Properties
{
    using System;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("CFSendTo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string installing => ResourceManager.GetString("installing", resourceCulture);

        internal static string got_sendto_dir => ResourceManager.GetString("got_sendto_dir", resourceCulture);

        internal static string installing_to => ResourceManager.GetString("installing_to", resourceCulture);

        internal static string Mail_recipient_with_ObrotroFiles_lnk => ResourceManager.GetString("Mail_recipient_with_ObrotroFiles_lnk", resourceCulture);

        internal static string E_mail_using_Obrotro_Files => ResourceManager.GetString("E_mail_using_Obrotro_Files", resourceCulture);
    }
}
