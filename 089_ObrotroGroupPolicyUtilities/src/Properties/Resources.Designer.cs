namespace Obrotro.GroupPolicy.Utilities.Properties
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
                    resourceMan = new ResourceManager("Obrotro.GroupPolicy.Utilities.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ClientIPErrorBadRange => ResourceManager.GetString("ClientIPErrorBadRange", resourceCulture);

        internal static string ClientIPErrorEmptyString => ResourceManager.GetString("ClientIPErrorEmptyString", resourceCulture);

        internal static string ClientIPErrorInvalid => ResourceManager.GetString("ClientIPErrorInvalid", resourceCulture);

        internal static string ClientIPWarning => ResourceManager.GetString("ClientIPWarning", resourceCulture);

        internal static string EditionDesktopOS => ResourceManager.GetString("EditionDesktopOS", resourceCulture);

        internal static string EditionFeaturePack => ResourceManager.GetString("EditionFeaturePack", resourceCulture);

        internal static string EditionMultiSession => ResourceManager.GetString("EditionMultiSession", resourceCulture);

        internal static string EditionServerOS => ResourceManager.GetString("EditionServerOS", resourceCulture);

        internal static string EditionSingleSession => ResourceManager.GetString("EditionSingleSession", resourceCulture);

        internal static string ProductDisplayName_XA => ResourceManager.GetString("ProductDisplayName_XA", resourceCulture);

        /// <summary>
        ///   Formats "{0} {1}": a version followed by its edition label.
        /// </summary>
        internal static string VersionDisplayName(object version, object edition)
        {
            return string.Format(resourceCulture, ResourceManager.GetString("VersionDisplayName", resourceCulture), version, edition);
        }
    }
}
