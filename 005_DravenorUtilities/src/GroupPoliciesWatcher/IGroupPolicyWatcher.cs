/*
 * Contract for a disposable watcher that raises an event with a machine flag on group policy
 * updates.
 */
using System;

namespace Dravenor.Utilities.GroupPoliciesWatcher
{
    public delegate void GroupPolicyUpdateDelegate(bool machine);

    public interface IGroupPolicyWatcher : IDisposable
    {
        event GroupPolicyUpdateDelegate GroupPolicyUpdated;

        bool Listening { get; }

        void StartWatching();

        void StopWatching();
    }
}
