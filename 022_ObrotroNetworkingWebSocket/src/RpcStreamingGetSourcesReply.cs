/*
 * Data contract returned for a GetSources call: the list of streaming sources, an untyped
 * Properties value and extra DynamicProperties in Other. Order fixes their serialized sequence,
 * and EmitDefaultValue false leaves each one out when null.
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
        public class RpcStreamingGetSourcesReply : DataContract
        {
            /// <summary>
            /// GetSourcesEventArgs creates this as an empty list, so handlers can add entries
            /// without creating the list.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 1, EmitDefaultValue = false)]
            public List<RpcStreamingSource> Sources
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
