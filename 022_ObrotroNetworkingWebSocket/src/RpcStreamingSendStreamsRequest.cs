/*
 * Data contract for a SendStreams request: the target list, untyped Properties and extra
 * DynamicProperties, each written in the given Order and left out when null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obrotro.Networking.WebSocket;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket
{
    namespace Rpc
    {
        [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.vendor.example/Obrotro.Networking.WebSocket")]
        public class RpcStreamingSendStreamsRequest : DataContract
        {
            /// <summary>
            /// Unlike the reply's Sources, nothing here pre-creates Targets, so it is null when the
            /// sender omits it.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 1, EmitDefaultValue = false)]
            public List<RpcStreamingTarget> Targets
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

            [System.Runtime.Serialization.DataMember(Order = 3, EmitDefaultValue = false)]
            public DynamicProperties Other
            {
                set;
                get;
            }
        }
    }
}
