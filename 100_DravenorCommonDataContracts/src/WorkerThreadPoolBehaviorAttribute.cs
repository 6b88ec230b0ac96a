/*
 * A contract behavior, applied as an attribute on a service class, that hands WCF dispatch one
 * shared WorkerThreadPoolSynchronizer. Only ApplyDispatchBehavior does any work; the other hooks
 * are empty.
 */
namespace Dravenor.Common.Data.Contracts
{
    using System;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;

    [AttributeUsage( AttributeTargets.Class )]
    public class WorkerThreadPoolBehaviorAttribute : Attribute, IContractBehavior
    {
        public WorkerThreadPoolBehaviorAttribute()
        {
        }

        /// <summary>
        /// This is a single static instance shared by every service carrying the attribute, and it
        /// holds no state.
        /// </summary>
        private static readonly WorkerThreadPoolSynchronizer localSynchronizer = new WorkerThreadPoolSynchronizer();

        void IContractBehavior.AddBindingParameters( ContractDescription description, ServiceEndpoint endpoint, BindingParameterCollection parameters )
        {
        }

        void IContractBehavior.ApplyClientBehavior( ContractDescription description, ServiceEndpoint endpoint, ClientRuntime proxy )
        {
        }

        void IContractBehavior.ApplyDispatchBehavior( ContractDescription description, ServiceEndpoint endpoint, DispatchRuntime dispatch )
        {
            // WCF posts incoming operations to this context, so they run on thread-pool threads
            // and may run at the same time.
            dispatch.SynchronizationContext = localSynchronizer;
        }

        void IContractBehavior.Validate( ContractDescription description, ServiceEndpoint endpoint )
        {
        }
    }
}
