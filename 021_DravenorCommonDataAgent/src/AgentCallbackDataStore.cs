/*
 * Keeps at most one CallbackRelayPoint in a static slot behind one lock. TrySave fills the slot
 * only when it is empty, ForceSave overwrites it, and Pop takes the value out, so each stored
 * relay is handed out once.
 */
using Obrotro.Wem.Common.Data.Shared;

namespace Dravenor.Common.Data.Agent {
    public static class AgentCallbackDataStore {
        private static volatile CallbackRelayPoint s_pair;
        private static readonly object s_syncObject = new object();

        //if there is agent callback waiting in data store, it will throw it away
        public static void ForceSave(CallbackRelayPoint relay) {
            lock (s_syncObject) {
                s_pair = relay;
            }
        }

        /// <summary>
        /// Returns null when nothing is stored, and the slot is always empty afterwards.
        /// </summary>
        public static CallbackRelayPoint Pop() {
            lock (s_syncObject) {
                CallbackRelayPoint current = s_pair;
                s_pair = null;
                return current;
            }
        }

        public static bool TrySave(CallbackRelayPoint relay) {
            lock (s_syncObject) {
                if (s_pair == null) {
                    s_pair = relay;
                    return true;
                }
                return false;
            }
        }
    }
}
