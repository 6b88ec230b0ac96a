/*
 * Event arguments carrying a network-availability flag, set only through the internal constructor.
 */
using System;

namespace JalvaRa.Utils {
    public class NetworkAvailabilityChangedArgs : EventArgs {
        public bool IsAvailable { get; private set; }

        internal NetworkAvailabilityChangedArgs( bool isAvailable ) {
            IsAvailable = isAvailable;
        }

    }
}
