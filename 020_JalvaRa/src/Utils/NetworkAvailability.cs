using System;
using System.Net.NetworkInformation;

using JalvaRa.Diagnostics;

namespace JalvaRa.Utils {
    public static class NetworkAvailability {
        /// <summary>
        /// Whether or not this class has been initialized.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// Whether or not the network is currently available.
        /// </summary>
        private static bool _isAvailable = false;

        /// <summary>
        /// An object suitable for locking.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Initializes the NetworkAvailability class for use with NetworkAvailabilityChanged event.
        /// </summary>
        /// <returns><see langword="true"/> if the network is available; otherwise, <see langword="false"/>.</returns>
        public static bool Initialize( ) {
            lock( _lock ) {
                if( !_initialized ) {
                    _isAvailable = IsAvailable( );
                    _initialized = true;
                }
            }

            return _isAvailable;
        }

        /// <summary>
        /// Uninitializes the NetworkAvailability class.
        /// </summary>
        private static void Uninitialize( ) {
            _initialized = false;
        }

        /// <summary>
        /// Returns whether or not any network is available. The definition is subject to change.
        /// </summary>
        /// <returns><see langword="true"/> if the network is available; otherwise, <see langword="false"/>.</returns>
        public static bool IsAvailable( ) {

            var trace = FunctionTrace.Enter( System.Reflection.MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full );

            try { 
                // check if any network is available
                var available = NetworkInterface.GetIsNetworkAvailable( );

                // check if at least one non-loopback network is up and has sent/received data
                if( available ) { 
                    var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces( );
                    foreach( var networkInterface in networkInterfaces ) {
                        if((networkInterface.OperationalStatus == OperationalStatus.Up) && 
                           (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel) && 
                           (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)) { 
                            var stats = networkInterface.GetIPv4Statistics( );
                            if( (stats.BytesReceived > 0) && (stats.BytesSent > 0) ) {
                                trace.Exit( "Network available" );
                                return true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex) {
                trace.Error( "NetworkInterface class threw an exception." );
                trace.Except( ex );
            }

            trace.Exit( "Network not available" );

            return false;
        }

        /// <summary>
        /// An event raised when the NetworkAvailability changes.
        /// </summary>
        private static NetworkAvailabilityChangedHandler _userEventHandlers;

        /// <summary>
        /// Occurs when the network availability of the system has changed.
        /// </summary>
        public static event NetworkAvailabilityChangedHandler Changed {
            add {
                lock( _lock ) { 
                    Initialize( );

                    if(_userEventHandlers == null) {
                        NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
                        NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
                    }
                    _userEventHandlers += value;
                }
            }

            remove {
                lock( _lock ) {
                    _userEventHandlers -= value;

                    if(_userEventHandlers == null) {
                        NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
                        NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;

                        Uninitialize( );
                    }
                }
            }
        }

        /// <summary>
        /// Quasi-handler for NetworkChange_NetworkAvailabilityChanged.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void NetworkChange_NetworkAvailabilityChanged( object sender, NetworkAvailabilityEventArgs e ) {
            var trace = FunctionTrace.Enter( System.Reflection.MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full );

            trace.Log( "NetworkAvailabilityEventArgs.IsAvailable = {0}", e.IsAvailable );

            // always re-calculate because we might hit bad luck due to race conditions
            NetworkAvailabilityChanged( sender );

            trace.Exit( );
        }

        /// <summary>
        /// Quasi-handler for NetworkChange_NetworkAddressChanged.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void NetworkChange_NetworkAddressChanged( object sender, EventArgs e ) {
            var trace = FunctionTrace.Enter( System.Reflection.MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full );

            NetworkAvailabilityChanged( sender );

            trace.Exit( );
        }

        /// <summary>
        /// Event dispatcher.
        /// </summary>
        private static void NetworkAvailabilityChanged( object sender ) {
            var trace = FunctionTrace.Enter( System.Reflection.MethodBase.GetCurrentMethod(), FunctionTraceLevel.Full );

            try {
                var isAvailable = IsAvailable( );

                if( _isAvailable != isAvailable) {

                    NetworkAvailabilityChangedHandler userEventHandlers = null;
                    lock( _lock ) { 
                        _isAvailable = isAvailable;
                        userEventHandlers = _userEventHandlers;
                    }

                    if(userEventHandlers != null) {
                        userEventHandlers(sender, new NetworkAvailabilityChangedArgs( _isAvailable ));
                    }
                }
            }
            catch( Exception exception ) { 
                trace.Error( "NetworkInterface class threw an exception." );
                trace.Except( exception );
            }

            trace.Exit( );   
        }
    }
}
