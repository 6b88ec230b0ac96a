/*
 * Serializable exception type with the four usual constructors and no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Networking.WebSocket
{
    namespace Rpc
    {
        [Serializable]
        public class RpcServiceIdNotFoundException
            : Exception
        {
            public RpcServiceIdNotFoundException()
            {
            }

            public RpcServiceIdNotFoundException(string message)
                : base(message)
            {
            }

            public RpcServiceIdNotFoundException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            /// <summary>
            /// Serialization constructor, used when the exception is rebuilt from
            /// SerializationInfo. It restores only the base Exception state.
            /// </summary>
            protected RpcServiceIdNotFoundException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }
    }
}
