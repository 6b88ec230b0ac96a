/*
 * Data contract naming one streaming source by Key, with optional untyped Properties.
 */
using System;
using Obrotro.Networking.WebSocket;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket
{
    namespace Rpc
    {
        [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.vendor.example/Obrotro.Networking.WebSocket")]
        public class RpcStreamingSource : DataContract
        {
            /// <summary>
            /// Key has no EmitDefaultValue setting, so it is always serialized, even when null,
            /// while Properties is dropped when null.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 1)]
            public String Key
            {
                set;
                get;
            }

            [System.Runtime.Serialization.DataMember(Order = 2, EmitDefaultValue = false)]
            public Object Properties
            {
                set;
                get;
            }
        }
    }
}
