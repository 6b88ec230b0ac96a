/*
 * Raises GroupPolicyUpdated with true when machine policy is refreshed and false when user policy
 * is refreshed. StartWatching and StopWatching forward to BaseWorker's Start and Stop. InternalRun
 * creates a fresh notification registration and blocks on its events until the cancellation token
 * fires or an error occurs, then disposes the registration. Subscribers and the Listening flag are
 * updated with interlocked operations, so they can be changed from any thread.
 */
using System;
using System.Threading;

using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Utilities.GroupPoliciesWatcher
{
    /// <summary>
    /// See http://msdn.microsoft.com/en-us/library/windows/desktop/bb353956%28v=vs.85%29.aspx
    /// </summary>
    public sealed class GroupPolicyWatcher : BaseWorker, IGroupPolicyWatcher
    {
        private readonly GroupPolicyNotificationRegistrationBuilder _registrationBuilder;
        private GroupPolicyUpdateDelegate _groupPolicyUpdatedEvent;
        /// <summary>
        /// Stored as an int holding 1 or 0, so that Interlocked can read and write it.
        /// </summary>
        private int _listening;

        /// <summary>
        /// Initializes an instance of group policy watcher
        /// </summary>
        public GroupPolicyWatcher(ILogger logger) : this(new GroupPolicyNotificationRegistrationBuilder(), logger) { }

        /// <summary>
        /// Initializes an instance of group policy watcher with a registrationBuilder. This is useful for unit testing purpose
        /// </summary>
        /// <param name="registrationBuilder">custom registrationbuilder</param>
        /// <param name="logger">logger</param>
        public GroupPolicyWatcher(GroupPolicyNotificationRegistrationBuilder registrationBuilder, ILogger logger) : base(logger)
        {
            _registrationBuilder = registrationBuilder;
        }

        public event GroupPolicyUpdateDelegate GroupPolicyUpdated
        {
            // Lock-free subscribe: builds the combined delegate from a snapshot and retries if
            // another thread replaced the field before the swap, so no subscription is lost.
            add
            {
                GroupPolicyUpdateDelegate prevHandler;
                GroupPolicyUpdateDelegate newHandler;
                do
                {
                    prevHandler = _groupPolicyUpdatedEvent;
                    newHandler = (GroupPolicyUpdateDelegate) Delegate.Combine(prevHandler, value);
                } while (Interlocked.CompareExchange(ref _groupPolicyUpdatedEvent,
                        newHandler, prevHandler) !=
                    prevHandler);
            }
            remove
            {
                GroupPolicyUpdateDelegate prevHandler;
                GroupPolicyUpdateDelegate newHandler;
                do
                {
                    prevHandler = _groupPolicyUpdatedEvent;
                    newHandler = (GroupPolicyUpdateDelegate) Delegate.Remove(prevHandler, value);
                } while (Interlocked.CompareExchange(ref _groupPolicyUpdatedEvent,
                        newHandler, prevHandler) !=
                    prevHandler);
            }
        }

        public bool Listening
        {
            get
            {
                // The exchange writes 1 only when the value is already 1, so the value never
                // changes and this is just an atomic read.
                return Interlocked.CompareExchange(ref _listening, 1, 1) == 1;
            }
            set
            {
                Interlocked.Exchange(ref _listening, value ? 1 : 0);
            }
        }

        public void StartWatching()
        {
            Start();
        }

        public void StopWatching()
        {
            Stop();
        }

        protected override void InternalRun(CancellationToken token)
        {
            try
            {
                // Each run gets its own registration, and leaving the using block unregisters the
                // notifications and closes the handles.
                using (var registration = _registrationBuilder.CreateRegistration())
                {
                    // Order matters. WaitAny returns the lowest index among the signalled handles,
                    // so the token at index 0 wins over pending policy events, and indices 1 and 2
                    // map to machine and user.
                    var eventArray = new[]
                   {
                       token.WaitHandle,
                       registration.MachinePolicyEvent,
                       registration.UserPolicyEvent
                   };

                    Listening = true;
                    // When Listening is set to false from outside, the loop ends only after the
                    // next WaitAny returns.
                    while (Listening)
                    {
                        var result = WaitHandle.WaitAny(eventArray);
                        if (result == 0)
                        {
                            Listening = false;
                            // stop signal received
                        }
                        else
                        {
                            // result == 1 yields true for a machine update and false for index 2,
                            // a user update. An exception thrown by a subscriber reaches the outer
                            // catch and ends watching.
                            _groupPolicyUpdatedEvent?.Invoke(result == 1);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing because destructor force GPO watcher to stop
            }
            catch (Exception e)
            {
                // Any other failure, including a registration error, stops listening and is logged
                // as a warning rather than rethrown.
                Listening = false;
                Logger.AddWarning(MiscUtils.GetCodePath(), e.Message);
            }
        }
    }
}
