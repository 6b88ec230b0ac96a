/*
 * Declares a queue of deferred calls, each given as target object, method name and arguments. It
 * reports the queue length, the number of calls dropped by the length limit, and a wait handle for
 * an empty queue.
 */
using System;
using System.Threading;

namespace Obrotro.Euem.Sems.Library.MethodCallProcessing
{
    internal interface IMethodCallProcessingQueue
    {
        void Start();

        void AddMethod(Object obj, String name, Object[] args);

        int QueueLength { get; }
        uint MethodsDroppedDueToQueueLengthLimit { get; }
        WaitHandle EmptyQueueWaitHandle { get; }
    };
}
