/*
 * Opens an HTTP WCF proxy to a connector's authentication service at construction and fetches
 * access tokens through it. A constructor that fails partway disposes what it created. Dispose
 * closes the proxy, falls back to aborting it, and leaves the client unusable.
 */
using Obrotro.Wem.Cloud.Connector.Authentication.Common;
using System;
using System.ServiceModel;

namespace Dravenor.Common.Data
{
    public sealed class ConnectorAuthClient : IDisposable
    {
        private BaseWcfProxy<IConnectorAuthContract>
            _userAuthProxy;

        private readonly string _connectorFQDN;


        public ConnectorAuthClient(string connectorFQDN)
        {
            // Becomes true only after Open succeeds; if anything before that throws, the finally
            // block disposes the partially built proxy and the exception still propagates.
            bool needDispose = false;
            try
            {
                this._connectorFQDN = connectorFQDN;

                this._userAuthProxy = new BaseWcfProxy<IConnectorAuthContract>(ConnectorAuthContract.EndpointNameHttp,
                        new EndpointAddress(getConnectorEndpointUri()));

                this._userAuthProxy.Open();
                needDispose = true;
            }
            finally
            {
                if (!needDispose)
                    Dispose();
            }
        }

        private string getConnectorEndpointUri()
        {
            return string.Format(
                ConnectorAuthContract.EndpointHostUriBaseHttp,
                (string.IsNullOrEmpty(this._connectorFQDN) ? "127.0.0.1" : this._connectorFQDN));
        }

        public ConnectorAuthContext GetAccessToken(string service)
        {
            // True after Dispose, which nulls the proxy.
            if (_userAuthProxy == null)
                throw new ArgumentNullException("Please initialize first");
            return _userAuthProxy.GetChannel().GetAccessToken(service);
        }

        public void Dispose()
        {
            // Close can throw, for example on a faulted channel; Abort is then attempted, and any
            // failures of both calls are swallowed.
            try
            {
                this._userAuthProxy?.Close();
            }
            catch
            {
                try
                {
                    this._userAuthProxy?.Abort();
                }
                catch { }
            }
            this._userAuthProxy = null;
        }
    }
}
