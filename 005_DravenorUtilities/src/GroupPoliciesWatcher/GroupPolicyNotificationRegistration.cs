/*
 * Registers two auto-reset events with Windows group policy notification, one for machine policy
 * and one for user policy, so that a waiting thread wakes up after a policy refresh. Registration
 * happens in the constructor, and a failure is thrown as the exception mapped from the last Win32
 * error. Dispose unregisters both events and then closes their handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Dravenor.Utilities.GroupPoliciesWatcher
{
    public class GroupPolicyNotificationRegistration : IDisposable
    {
        private readonly AutoResetEvent _machinePolicyEvent;
        private readonly AutoResetEvent _userPolicyEvent;

        public GroupPolicyNotificationRegistration()
        {
            _machinePolicyEvent = new AutoResetEvent(false);
            _userPolicyEvent = new AutoResetEvent(false);

            // The flag selects the scope: true registers for machine policy changes and false for
            // user policy changes.
            ThrowOnFalseResult(NativeMethods.RegisterGPNotification(_machinePolicyEvent.SafeWaitHandle, true));
            ThrowOnFalseResult(NativeMethods.RegisterGPNotification(_userPolicyEvent.SafeWaitHandle, false));
        }

        public virtual void Dispose()
        {
            try
            {
                ThrowOnFalseResult(NativeMethods.UnregisterGPNotification(_machinePolicyEvent.SafeWaitHandle));
                ThrowOnFalseResult(NativeMethods.UnregisterGPNotification(_userPolicyEvent.SafeWaitHandle));
            }
            finally
            {
                // Runs even when unregistration throws, so both wait handles are closed in every
                // case.
                _machinePolicyEvent.Close();
                _userPolicyEvent.Close();
            }
        }

        private static void ThrowOnFalseResult(bool result)
        {
            // Converts the thread's last Win32 error into an HRESULT and throws the exception that
            // matches it.
            if (!result)
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
        }

        /// <summary>
        /// Triggered when machine policy is updated
        /// </summary>
        public AutoResetEvent MachinePolicyEvent => _machinePolicyEvent;

        /// <summary>
        /// Triggered when user policy is updated
        /// </summary>
        public AutoResetEvent UserPolicyEvent => _userPolicyEvent;
    }
}
