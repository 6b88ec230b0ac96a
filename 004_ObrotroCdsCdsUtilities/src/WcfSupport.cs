using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;
using Obrotro.Diagnostics;

namespace Obrotro.Cds.CdsUtilities
{
    public class WcfSupport : IWcfSupport
    {
        /// <summary>
        /// This method returns the caller's identity.
        /// </summary>
        public SecurityIdentifier FindCallerSecurityIdentifier(OperationContext operationContext)
        {
            // Null is returned when the caller is anonymous or not authenticated, or when the
            // context has no Windows identity.
            SecurityIdentifier securityIdentifier = null;

            try
            {
                // A null context, a null security context or a null WindowsIdentity all surface as
                // a NullReferenceException, which is caught below and logged.
                WindowsIdentity identity = operationContext.ServiceSecurityContext.WindowsIdentity;
                if (identity.IsAuthenticated)
                {
                    securityIdentifier = identity.User;
                }
            }
            catch (NullReferenceException e)
            {
                Log.TraceErr("Error {0} when obtaining caller's Sid", e);
            }

            return securityIdentifier;
        }

        /// <summary>
        /// Determine the remote IP address from OperationContext.
        /// </summary>
        /// <param name="context">Operation context to query.</param>
        /// <returns>Remote IP address.</returns>
        public string FindClientIPAddress(OperationContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context", "context should not be null");

            string ipAddress = null;

            // The address comes from the transport's remote endpoint. It is null for transports
            // that do not supply that property.
            MessageProperties messageProperties = context.IncomingMessageProperties;

            // try to get the caller context info
            object prop;
            if (messageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out prop))
            {
                RemoteEndpointMessageProperty p = prop as RemoteEndpointMessageProperty;
                if (p != null)
                {
                    ipAddress = p.Address;
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Determine the remote IP address from OperationContext. This always returns a valid IP address
        /// being either the one from the current context or a string to indicate this is not a valid IP address.
        /// </summary>
        /// <param name="context">Operation context to query.</param>
        /// <returns>Remote IP address.</returns>
        public string FindClientFriendlyIPAddress(OperationContext context)
        {
            string ipAddress = FindClientIPAddress(context);

            if (String.IsNullOrEmpty(ipAddress))
            {
                // Gives a fixed placeholder for logs and messages. Callers must not parse the
                // result as an address.
                ipAddress = "Unknown IP";
            }

            return ipAddress;
        }

    }

}
