/*
 * Makes the HdxCredentialSelector class available to out-of-process COM clients and starts an
 * InSessionPipeService alongside it. Disposing undoes both. Each registration cookie kept in
 * _comRegistration is unregistered. The pipe service is stopped only on an explicit Dispose, not
 * from the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Obrotro.Authentication.IdentityAssertion
{
    public class ComServer : IDisposable
    {
        /// <summary>
        /// Allow creating VDA credential selector for a session
        /// </summary>
        private readonly RegistrationServices _registrationServices = new RegistrationServices(); 
        /// <summary>
        /// Cookies returned by RegisterTypeForComClients; each one must be handed back to
        /// UnregisterTypeForComClients to withdraw the class.
        /// </summary>
        private readonly List<int> _comRegistration = new List<int>();
        private readonly InSessionPipeService _inSessionPipeService;


        public ComServer()
        {
            // LocalServer with MultipleUse lets one registration serve every activation request
            // from other processes.
            _comRegistration.Add(_registrationServices.RegisterTypeForComClients(typeof(HdxCredentialSelector),
                    RegistrationClassContext.LocalServer, RegistrationConnectionType.MultipleUse));

            _inSessionPipeService = new InSessionPipeService();
            _inSessionPipeService.Start();
        }


        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                // already disposed
                return;
            }

            // Clean Unmanaged resources
            foreach (var cookie in _comRegistration)
            {
                _registrationServices.UnregisterTypeForComClients(cookie);
            }

            // Clean Managed resources
            if (disposing)
            {
                // Skipped on the finalizer path, because another managed object may already have
                // been finalized then.
                _inSessionPipeService.Stop();
            }

            // Only called once
            _disposed = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // pattern from msdn
            Dispose(true);
            // The finalizer would only repeat the unregistration already done above.
            GC.SuppressFinalize(this);
        }
        ~ComServer()
        {
            // Only unmanaged resources cleanup
            Dispose(false);
        }
        #endregion

        #region private members
        private bool _disposed;
        #endregion
    }
}
