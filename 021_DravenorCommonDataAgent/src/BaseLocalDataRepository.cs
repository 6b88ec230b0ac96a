/*
 * Singleton holder for VuemLocalDataRepository that receives its IAgentLocalDataProvider through
 * InitializeDataRepository, which does nothing unless the instance derives from
 * BaseDataRepository<IAgentLocalDataProvider>. Closing disposes the provider when it implements
 * IDisposable.
 */
using System;
using Dravenor.Utilities.Extensions.Threading;

namespace Dravenor.Common.Data.Agent
{
    public class BaseLocalDataRepository : BaseDataRepository<IAgentLocalDataProvider>
    {
         /// <summary>
         /// Private here, so derived types reach the instance only through Instance.
         /// </summary>
         private static readonly Lazy<VuemLocalDataRepository> DataRepositoryLazy =
            new Lazy<VuemLocalDataRepository>(() => new VuemLocalDataRepository());

        public static IVuemLocalDataRepository Instance => DataRepositoryLazy.Value;

        public static void InitializeDataRepository(IAgentLocalDataProvider dataProxy)
        {
            if (Instance is BaseDataRepository<IAgentLocalDataProvider> dataRepositoryBase)
                dataRepositoryBase.DataProxy = dataProxy;
        }

        public override void CloseDataRepositoryConnection()
        {
            using (_dataProxyLocker.GetWriteLock())
            {
                (_dataProxy as IDisposable)?.Dispose();
            }
        }
    }
}
