namespace Dravenor.Common.Data.Contracts
{
    using System.Threading;

    /// <summary>
    /// Class for .NET client uses ASynchronization Context to replace its deafult one.
    /// so the callbacks will happen use WorkerThread Pool Thread.
    /// It is not a thread-safe code and should only be used when you are sure your implementation
    /// of callback is thread-safe.
    /// </summary>
    public class WorkerThreadPoolSynchronizer : SynchronizationContext
    {
        public WorkerThreadPoolSynchronizer()
        {
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(d), state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
        }
    }
}
