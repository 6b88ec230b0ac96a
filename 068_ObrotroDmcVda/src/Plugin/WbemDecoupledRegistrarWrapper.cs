/*
 * Wraps a WMI decoupled registrar COM object together with one provider's CLSID and name. It
 * creates the provider from its CLSID to register it under a namespace, and later unregisters it
 * through the same registrar.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using Obrotro.Dmc.Vda.Common;

namespace Obrotro.Dmc.Vda.Plugin
{
    /// <summary>
    /// Manage the registration of a COM Decoupled Registrar class
    /// </summary>
    internal class WbemDecoupledRegistrarWrapper
    {  
        private string ClsId { get; set; }
        private string ProviderName { get; set; }
        private IWbemDecoupledRegistrar registrar { get; set; }

        public WbemDecoupledRegistrarWrapper(string clsId, string providerName)
        {
            ClsId = clsId;
            ProviderName = providerName;
            registrar = (IWbemDecoupledRegistrar)new WbemDecoupledRegistrar();
        }

        /// <summary>
        /// Register
        /// </summary>
        internal int Register(string clsNamespace)
        {
            // A malformed ClsId throws FormatException. Passing true makes an unknown CLSID throw
            // instead of returning null. Each call creates a new provider instance.
            Type providerType = Type.GetTypeFromCLSID(new Guid(ClsId), true);
            object provider = Activator.CreateInstance(providerType);
            // Passes flags 0 with null context, user and locale, and returns the registrar's
            // HRESULT, which is 0 on success.
            return registrar.Register(0, null, null, null, clsNamespace, ProviderName, provider);
        }

        /// <summary>
        /// UnRegister
        /// </summary>
        internal int UnRegister()
        {
            // This value is returned only when no registrar is set, because a nonzero registrar
            // code is thrown rather than returned.
            int err = -1;

            if (registrar != null)
            {
                err = registrar.UnRegister();
                if (err != 0)
                {
                    Log.TraceErr("IWbemDecoupledRegistrar UnRegister failed w/err 0x" +
                                 err.ToString("X", CultureInfo.InvariantCulture));
                    throw new Win32Exception(err);
                }
            }

            return err;
        }
    }
}
