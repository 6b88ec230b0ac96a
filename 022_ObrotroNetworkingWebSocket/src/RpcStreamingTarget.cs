/*
 * Data contract naming one streaming target by Key and Id, with optional untyped Properties.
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
        public class RpcStreamingTarget : DataContract
        {
            [System.Runtime.Serialization.DataMember(Order = 1)]
            public String Key
            {
                set;
                get;
            }

            /// <summary>
            /// Key and Id are always serialized, so an Id of 0 is still written; only Properties is
            /// omitted when null.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 2)]
            public Int32 Id
            {
                set;
                get;
            }

            [System.Runtime.Serialization.DataMember(Order = 3, EmitDefaultValue = false)]
            public Object Properties
            {
                set;
                get;
            }
        }
    }
}
