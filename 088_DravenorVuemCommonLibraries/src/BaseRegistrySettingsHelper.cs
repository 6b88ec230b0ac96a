using Obrotro.Wem.Security.Registry;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// base class for work with registry settings
    /// </summary>
    public abstract class BaseRegistrySettingsHelper
    {

        /// <summary>
        /// Static field: every instance, whatever its subclass, shares one flag name, and the most
        /// recently constructed helper decides it.
        /// </summary>
        private static string _dravenorFlag;

        /// <summary>
        /// Constructor which sets dravenor specific flag to registry subkey to easily find update performed by vuem
        /// </summary>
        /// <param name="dravenorFlagName"></param>
        protected BaseRegistrySettingsHelper(string dravenorFlagName)
        {
            // The static helpers read DravenorFlagName, so at least one instance must be
            // constructed before they are called.
            SetName(dravenorFlagName);
        }

        private static void SetName(string name)
        {
            _dravenorFlag = name;
        }

        /// <summary>
        /// Dravenor flag Name
        /// </summary>
        protected static string DravenorFlagName
        {
            get
            {
                return _dravenorFlag;
            }
        }

        /// <summary>
        /// Removes flag from registry
        /// </summary>
        protected static void RemoveSetByVuemFlag()
        {
            var secureRegistry = new RegistrySettings();
            secureRegistry.Remove(DravenorFlagName);
        }

        /// <summary>
        /// check if dravenor feature was used to overwrite default registry subkey value
        /// </summary>
        /// <returns></returns>
        protected static bool IsSetByVuem()
        {
            var secureRegistry = new RegistrySettings();
            // A missing flag counts as not set, so the same value is never read when absent.
            if (!secureRegistry.Exists(DravenorFlagName))
            {
                return false;
            }
            bool property = StringToBool(secureRegistry.Get<string>(DravenorFlagName));

            return property;
        }

        /// <summary>
        /// Set a flag that Vuem is used to overwrite default registry subkey value
        /// </summary>
        protected static void ApplySetByVuemFlag()
        {
            var secureRegistry = new RegistrySettings();
            secureRegistry.Set(DravenorFlagName, RegistryLocations.TrueValue);
        }

        /// <summary>
        /// converts string to bool
        /// </summary>
        protected static bool StringToBool(string str)
        {
            // Exact, case-sensitive match against TrueValue; null or any other text gives false.
            return str == RegistryLocations.TrueValue;
        }
    }
}
