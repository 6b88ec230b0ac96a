/*
 * Declares the callback signature used to report network status changes.
 */
using System.Net.NetworkInformation;

namespace Dravenor.System_Helpers.Windows.Helpers.Specific_Helpers.Network
{
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
