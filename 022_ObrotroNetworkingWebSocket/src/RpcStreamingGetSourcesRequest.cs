/*
 * Data contract for a GetSources request, carrying untyped Criteria and extra DynamicProperties.
 * Each is omitted from the serialized form when null.
 */
using System;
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
        public class RpcStreamingGetSourcesRequest : DataContract
        {
            /// <summary>
            /// Typed as object, so the serializer must know the runtime type of whatever value is
            /// assigned.
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 1, EmitDefaultValue = false)]
            public Object Criteria
            {
                set;
                get;
            }

            [System.Runtime.Serialization.DataMember(Order = 2, EmitDefaultValue = false)]
            public DynamicProperties Other
            {
                set;
                get;
            }
        }
    }
}
