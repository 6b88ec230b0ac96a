using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dravenor.Common.Data
{
    /// <summary>
    /// Lets a service host create its service objects through a factory, so a service type can
    /// take constructor arguments.
    /// </summary>
    public class InstanceProviderBehavior<T> : IInstanceProvider, IContractBehavior where T : class
    {
        private readonly Func<T> _createInstance;

        public InstanceProviderBehavior(Func<T> createInstance)
        {
            _createInstance = createInstance;
        }

        /// <summary>
        /// Attaches the provider to the contract of every endpoint the host has so far.
        /// </summary>
        public void AddToAllContracts(ServiceHost host)
        {
            foreach (var endpoint in host.Description.Endpoints)
            {
                if (!endpoint.Contract.Behaviors.Contains(this))
                    endpoint.Contract.Behaviors.Add(this);
            }
        }

        public object GetInstance(InstanceContext instanceContext) => _createInstance();

        public object GetInstance(InstanceContext instanceContext, Message message) => _createInstance();

        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            (instance as IDisposable)?.Dispose();
        }

        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        { }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        { }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            dispatchRuntime.InstanceProvider = this;
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        { }
    }
}
