/*
 * Singleton holder for VuemAgentHostDataRepository. InitializeDataRepository wires it to an
 * IAgentBrokerHostDataProvider and assigns DataProxy only when the instance derives from the
 * matching BaseDataRepository.
 */
using System;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Common.Data.Agent
{
    public class BaseAgentHostDataRepository : BaseDataRepository<IAgentBrokerHostDataProvider>
    {
        protected static readonly Lazy<VuemAgentHostDataRepository> DataRepositoryLazy =
            new Lazy<VuemAgentHostDataRepository>(() => new VuemAgentHostDataRepository());

        public static IVuemAgentHostDataRepository Instance => DataRepositoryLazy.Value;

        public static void InitializeDataRepository(IAgentBrokerHostDataProvider dataProxy)
        {
            if (Instance is BaseDataRepository<IAgentBrokerHostDataProvider> dataRepositoryBase)
                dataRepositoryBase.DataProxy = dataProxy;
        }

        public override void CloseDataRepositoryConnection()
        {
            // A provider that is both an AgentBrokerClient and IDisposable is first closed and
            // then disposed; a failing cast just skips its step, and the reference is kept.
            using (_dataProxyLocker.GetWriteLock())
            {
                (_dataProxy as AgentBrokerClient)?.Close();
                (_dataProxy as IDisposable)?.Dispose();
            }
        }
    }
}
