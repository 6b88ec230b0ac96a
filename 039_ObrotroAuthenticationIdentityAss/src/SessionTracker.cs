using System.Collections.Concurrent;
using System.Security.Principal;

namespace Obrotro.Authentication.IdentityAssertion
{
    /// <summary>
    /// The credential server, cookie and user name of a certificate logon that allows virtual smart
    /// card use, kept per user SID so the in-session agent of that user can later ask for a handle.
    /// </summary>
    public class SessionTracker
    {
        private static readonly ConcurrentDictionary<SecurityIdentifier, SessionTracker> Sessions =
            new ConcurrentDictionary<SecurityIdentifier, SessionTracker>();

        public string UcsAddress { get; set; }
        public string UcsHandle { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// A later logon of the same user replaces the earlier entry.
        /// </summary>
        public static void Store(SecurityIdentifier sid, SessionTracker sessionTracker)
        {
            Sessions[sid] = sessionTracker;
        }

        public static void Remove(SecurityIdentifier sid)
        {
            SessionTracker removed;
            Sessions.TryRemove(sid, out removed);
        }

        /// <summary>
        /// Returns null when no logon of the user is tracked.
        /// </summary>
        public static SessionTracker Get(SecurityIdentifier sid)
        {
            SessionTracker sessionTracker;
            return sid != null && Sessions.TryGetValue(sid, out sessionTracker) ? sessionTracker : null;
        }
    }
}
