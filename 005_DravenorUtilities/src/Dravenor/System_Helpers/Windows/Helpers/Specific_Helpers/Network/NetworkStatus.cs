using System;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network
{
    /// <summary>
    /// Process-wide view of network availability. State is computed once in the static constructor
    /// and is refreshed only while AvailabilityChanged has subscribers.
    /// </summary>
    public static class NetworkStatus
    {
        /// <summary>
        /// Available means at least one interface that is up, is not a tunnel, and has both sent
        /// and received IPv4 bytes. An interface that is up but has no traffic does not count.
        /// </summary>
        private static bool IsAvaibleInternal()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up)
                .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .Select(i => i.GetIPv4Statistics())
                .Any(i => i.BytesReceived > 0 && i.BytesSent > 0);
        }

        /// <summary>
        /// Counts up, non-tunnel interfaces with IPv4 traffic in either direction. One that has
        /// only received bytes counts here but not in IsAvaibleInternal. Returns 0 when Windows
        /// reports no network at all.
        /// </summary>
        private static int GetAvailablityCheckValues()
        {
            var cnt = 0;

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                cnt = allNetworkInterfaces
                    .Where(i => i.OperationalStatus == OperationalStatus.Up)
                    .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .Select(i => i.GetIPv4Statistics())
                    .Count(i => i.BytesReceived + i.BytesSent > 0);
            }

            return cnt;
        }

        static NetworkStatus()
        {
            isAvailable = IsAvaibleInternal();
            networkAvailabilityValuesToCheck = GetAvailablityCheckValues();
        }

        private static bool isAvailable = false;

        private static NetworkStatusChangedHandler availabilityChangedEvent;

        private static int networkAvailabilityValuesToCheck;

        /// <summary>
        /// Notifies about changes in network availability.
        /// </summary>
        public static event NetworkStatusChangedHandler AvailabilityChanged
        {
            // Synchronized locks on the type, so the first-subscriber and last-subscriber checks
            // cannot interleave and hook NetworkChange twice or leave it hooked.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                if (availabilityChangedEvent == null)
                {
                    //This code is executed only by the first event subscriber
                    //we need to add the handler here, to be able to notify all current subscribers
                    //about network changes (calls are made on a separate thread), but let the client
                    //get all callbacks on his thread
                    NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged += OnNetworkAvailabilityChanged;
                }

                availabilityChangedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                availabilityChangedEvent -= value;

                if (availabilityChangedEvent == null)
                {
                    //last subscriber has unsubscribed
                    //remove the handler
                    NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                    NetworkChange.NetworkAddressChanged -= OnNetworkAvailabilityChanged;
                }
            }
        }

        /// <summary>
        /// Indicates whether the network is available.
        /// </summary>
        public static bool IsAvailable => isAvailable;

        /// <summary>
        /// Indicates whether the domain of this computer can be reached. Throws
        /// ActiveDirectoryObjectNotFoundException when the computer is in no domain and
        /// DirectoryServicesCOMException when the domain does not answer.
        /// </summary>
        public static bool IsDirectoryServicesReachable()
        {
            using (var domain = Domain.GetComputerDomain())
            using (var domainEntry = domain.GetDirectoryEntry())
            {
                return domainEntry.NativeObject != null;
            }
        }

        private static void OnNetworkAvailabilityChanged(object sender, EventArgs e)
        {
            OnNetworkAvailabilityChanged(sender);
        }

        private static void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            OnNetworkAvailabilityChanged(sender);
        }

        /// <summary>
        /// General method called by both event handlers when network availability changes.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        private static void OnNetworkAvailabilityChanged(object sender)
        {
            // Both values are recomputed on every NetworkChange callback. A change in the number
            // of active interfaces raises a notification even when IsAvailable stays the same.
            bool newVal = IsAvaibleInternal();

            var tmpCheckVal = GetAvailablityCheckValues();
            if (newVal != isAvailable || tmpCheckVal != networkAvailabilityValuesToCheck)
            {
                isAvailable = newVal;
                networkAvailabilityValuesToCheck = tmpCheckVal;

                //notify clients only about real change of network availability
                //NetworkChange raises events once for each network interface
                var handler = availabilityChangedEvent;
                if (handler != null)
                    handler(sender, new NetworkStatusChangedArgs(isAvailable));
            }
        }
    }
}
