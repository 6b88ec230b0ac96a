/*
 * Registers and unregisters two decoupled WMI providers in turn: a main provider under the
 * director namespace and an actions provider under its child actions namespace. Each provider has
 * a static wrapper built from a CLSID string and a provider name. Register and Unregister go
 * through both wrappers in the same order. They stop at the first nonzero result, log it in hex
 * and throw it as a Win32Exception.
 */
using System.ComponentModel;
using System.Globalization;
using Obrotro.Dmc.Vda.Common;

namespace Obrotro.Dmc.Vda.Plugin
{
    /// <summary>
    /// Performs the decoupled WMI provider registration
    /// </summary>
    public static class DecoupledRegistration
    {
        /// <summary>
        /// Static initializers run in text order, so these strings must stay above the wrapper
        /// fields that read them, or the wrappers would be built with null values.
        /// </summary>
        private static string WmiProviderID = "7B6807B1-1FBB-4FBD-8DD8-E17498EC13B8";
        private static string ActionsWmiProviderID = "B9EA26D6-0203-40DE-AEFA-3392FC8B3AF8";
        private static string WmiProviderName = "obrotro_dmc_wmi_provider";
        private static string ActionsWmiProviderName = "obrotro_dmc_wmi_actions_provider";
        private static string DirectorNamespaceString = "root\\obrotro\\director";
        private static string DirectorActionsNamespaceString = "root\\obrotro\\director\\actions";

        private static WbemDecoupledRegistrarWrapper providerRegistrar = new WbemDecoupledRegistrarWrapper(WmiProviderID, WmiProviderName);
        private static WbemDecoupledRegistrarWrapper actionsproviderRegistrar = new WbemDecoupledRegistrarWrapper(ActionsWmiProviderID, ActionsWmiProviderName);

        /// <summary>
        /// Register the command plugin with WMI to enable it to respond to commands.
        /// </summary>
        public static void Register()
        {
            int err = providerRegistrar.Register(DirectorNamespaceString);
            // If this throws, the actions provider is never registered, so the caller is left with
            // only the main provider registered.
            if (err != 0)
            {
                // The code is printed as uppercase hex, so for example -2147217407 is logged as
                // 80041001.
                Log.TraceErr("IWbemDecoupledRegistrar Register failed w/err 0x" +
                             err.ToString("X", CultureInfo.InvariantCulture));
                throw new Win32Exception(err);
            }

            err = actionsproviderRegistrar.Register(DirectorActionsNamespaceString);
            if (err != 0)
            {
                Log.TraceErr("IWbemDecoupledRegistrar Register failed w/err 0x" +
                             err.ToString("X", CultureInfo.InvariantCulture));
                throw new Win32Exception(err);
            }

        }

        /// <summary>
        /// Unregister the command plugin. 
        /// </summary>
        public static void Unregister()
        {
            // If the first unregister throws, the actions provider stays registered.
            if(providerRegistrar != null)
            {
                int err = providerRegistrar.UnRegister();
                if (err != 0)
                {
                    Log.TraceErr("IWbemDecoupledRegistrar UnRegister failed w/err 0x" +
                                 err.ToString("X", CultureInfo.InvariantCulture));
                    throw new Win32Exception(err);
                }
            }

            if(actionsproviderRegistrar != null)
            {
                int err = actionsproviderRegistrar.UnRegister();
                if (err != 0)
                {
                    Log.TraceErr("IWbemDecoupledRegistrar UnRegister failed w/err 0x" +
                                 err.ToString("X", CultureInfo.InvariantCulture));
                    throw new Win32Exception(err);
                }
            }
        }

    }
}
