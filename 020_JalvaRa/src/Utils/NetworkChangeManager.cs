/*
 * Delegate signature for handlers told that network availability changed, receiving sender and
 * arguments.
 */
using System;
using System.Net.NetworkInformation;


namespace JalvaRa.Utils
{
    public delegate void NetworkAvailabilityChangedHandler(Object sender, NetworkAvailabilityChangedArgs e);
}
