/*
 * Owns one WCF ServiceHost for service type T, built in one of four ways: around a ready singleton
 * instance, around typeof(T) with an instance provider behavior, the same plus one preset
 * endpoint, or around typeof(T) alone. Callers add endpoints, optionally a TCP metadata endpoint,
 * then call Open. Dispose closes the host, or aborts it when it is faulted or Close throws, and
 * then sets Host to null.
 */
namespace Dravenor.Common.Data
{
    public class ServiceHostWrapper<T> : IServiceHostWrapper, System.IDisposable
        where T : class
    {
        private readonly object syncLock = new object();

        public ServiceHostWrapper(T singletonServiceInstance)
        {
            if (Host == null)
            {
                lock (syncLock)
                {
                    if (Host == null)
                    {
                        Host = new System.ServiceModel.ServiceHost(singletonServiceInstance);
                    }
                }
            }
        }

        public ServiceHostWrapper(InstanceProviderBehavior<T> instanceProvider)
        {
            if (Host == null)
            {
                lock (syncLock)
                {
                    if (Host == null)
                    {
                        Host = new System.ServiceModel.ServiceHost(typeof(T));
                        // The provider is given the newly created host, so this step must come
                        // after the ServiceHost is constructed.
                        instanceProvider.AddToAllContracts(Host);
                    }
                }
            }
        }

        public ServiceHostWrapper(System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, InstanceProviderBehavior<T> instanceProvider)
        {
            if (Host == null)
            {
                lock (syncLock)
                {
                    if (Host == null)
                    {
                        Host = new System.ServiceModel.ServiceHost(typeof(T));
                        Host.AddServiceEndpoint(serviceEndpoint);
                        instanceProvider.AddToAllContracts(Host);
                    }
                }
            }
        }

        public ServiceHostWrapper()
        {
            if (Host == null)
            {
                lock (syncLock)
                {
                    if (Host == null)
                    {
                        Host = new System.ServiceModel.ServiceHost(typeof(T));
                    }
                }
            }
        }

        public System.ServiceModel.ServiceHost Host { get; private set; }

        public void AddServiceEndpoint(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
            Host.AddServiceEndpoint(endpoint);
        }

        public void Open()
        {
            Host.Open();
        }

        public void AddMetadataEndpoint(System.ServiceModel.EndpointAddress address)
        {
            // An existing metadata behavior is reused. The behaviors collection is keyed by type,
            // so adding a second ServiceMetadataBehavior would throw.
            var serviceMetadataBehavior = Host.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();
            if (serviceMetadataBehavior == null)
            {
                serviceMetadataBehavior = new System.ServiceModel.Description.ServiceMetadataBehavior();
                Host.Description.Behaviors.Add(serviceMetadataBehavior);
            }

            serviceMetadataBehavior.MetadataExporter.PolicyVersion = System.ServiceModel.Description.PolicyVersion.Policy15;
            Host.AddServiceEndpoint(typeof(System.ServiceModel.Description.IMetadataExchange),
                System.ServiceModel.Description.MetadataExchangeBindings.CreateMexTcpBinding(),
                address.Uri.ToString() + "/mex");
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed host needs releasing, so a call with disposing false does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // This stays false unless Close completes, so the finally block aborts the host after
            // the faulted early return or when Close throws.
            var dispose = false;
            try
            {
                if (Host.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    return;
                }

                Host.Close();
                dispose = true;
            }
            finally
            {
                if (!dispose)
                {
                    Host.Abort();
                }

                // With Host null, later Open, AddServiceEndpoint or Dispose calls on this wrapper
                // throw NullReferenceException.
                Host = null;
            }
        }
    }
}
