using System.Threading.Tasks;

namespace ShareFile.Client.Core.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without awaiting it; a fault is observed so it is not rethrown later.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => { _ = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
