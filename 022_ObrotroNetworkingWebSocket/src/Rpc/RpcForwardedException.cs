/*
 * Declares three serializable exception types that add no data of their own, so callers can catch
 * each case by type. Each has the usual message and inner-exception constructors plus the
 * protected serialization constructor, which passes SerializationInfo to Exception so the type can
 * be rebuilt after binary serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Obrotro.Networking.WebSocket.Rpc
{
    /// <summary>
    /// Carries only a message and an optional inner exception; the class itself throws nothing.
    /// </summary>
    [Serializable]
    public class RpcForwardedException : Exception
    {
        public RpcForwardedException()
        { }

        public RpcForwardedException(string message) : base(message)
        { }

        public RpcForwardedException(string message, Exception innerException) : base(message, innerException)
        { }

        protected RpcForwardedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Has the same constructor set as its neighbours, letting handlers tell this case apart by
    /// type alone.
    /// </summary>
    [Serializable]
    public class RpcGatewayDestinationNotFoundException : Exception
    {
        public RpcGatewayDestinationNotFoundException()
        { }

        public RpcGatewayDestinationNotFoundException(string message) : base(message)
        { }

        public RpcGatewayDestinationNotFoundException(string message, Exception innerException) : base(message, innerException)
        { }

        protected RpcGatewayDestinationNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Built the same way, as a separate Exception subclass rather than a subclass of the two types
    /// above.
    /// </summary>
    [Serializable]
    public class RpcInterGatewayNotFoundException : Exception
    {
        public RpcInterGatewayNotFoundException()
        { }

        public RpcInterGatewayNotFoundException(string message) : base(message)
        { }

        public RpcInterGatewayNotFoundException(string message, Exception innerException) : base(message, innerException)
        { }

        protected RpcInterGatewayNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
