/*
 * Carries the new network availability flag to subscribers of NetworkStatus.AvailabilityChanged.
 */
namespace Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network
{
    public class NetworkStatusChangedArgs
    {
        private bool _isAvailable;

        public NetworkStatusChangedArgs(bool isAvailable)
        {
            _isAvailable = isAvailable;
        }

        public bool IsAvailable => _isAvailable;
    }
}
