/*
 * Scopes COM client impersonation. ImpersonateClient calls CoImpersonateClient and records
 * success, and Dispose calls CoRevertToSelf only when that flag is set, so the object is meant to
 * wrap a using block; a non-zero HRESULT from either call raises WmiProviderException carrying
 * that code.
 */
using System;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using Obrotro.Dmc.Vda.Common;




namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    class ComImpersonator : IDisposable
    {
        bool m_bImpersonate = false;

        protected void Dispose(bool disposing)
        {

            if (m_bImpersonate)
            {
                int hr = NativeMethods.CoRevertToSelf();
                if (hr != 0)
                {
                    throw new WmiProviderException("Unable to revert to self", hr);
                }
                m_bImpersonate = false;

            }
        }


        public void ImpersonateClient()
        {

            int hr = NativeMethods.CoImpersonateClient();

            if (hr != 0)
            {
                throw new WmiProviderException("Unable to impersonate", hr);
            }

            // Set only after success, so a failed impersonation leaves nothing to revert.
            m_bImpersonate = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion
    }
}
