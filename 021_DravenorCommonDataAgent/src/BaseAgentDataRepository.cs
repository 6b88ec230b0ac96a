/*
 * Holds one lazily created VuemAgentDataRepository behind its interface and lets startup hand it
 * an IAgentDataProvider. InitializeDataRepository assigns DataProxy only when that instance
 * derives from BaseDataRepository<IAgentDataProvider>, and otherwise it does nothing.
 */
using System;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Common.Data.Agent
{
    public class BaseAgentDataRepository : BaseDataRepository<IAgentDataProvider>
    {
        protected static readonly Lazy<VuemAgentDataRepository> DataRepositoryLazy =
            new Lazy<VuemAgentDataRepository>(() => new VuemAgentDataRepository());

        public static IVuemAgentDataRepository Instance => DataRepositoryLazy.Value;

        public static void InitializeDataRepository(IAgentDataProvider dataProxy)
        {
            if (Instance is BaseDataRepository<IAgentDataProvider> dataRepositoryBase)
                dataRepositoryBase.DataProxy = dataProxy;
        }

        public override void CloseDataRepositoryConnection()
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                (_dataProxy as AgentProxyClient)?.Close();
                // Clearing the reference after Close leaves later calls with a null provider until
                // InitializeDataRepository runs again.
                _dataProxy = null;
            }
        }
    }
}
