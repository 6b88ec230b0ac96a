/*
 * Stamps each outgoing request with the machine name and this assembly's version as SOAP headers
 * in Tags.Identity.Namespace. Replies are left untouched.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Dravenor.Common.Data
{	
	public class ClientMessageInspector : IClientMessageInspector
	{
		private Version _clientVersion;

		public ClientMessageInspector() { }

		private Version GetVersionInfo()
		{
			// Cached on first use. GetExecutingAssembly gives the assembly that holds this code,
			// not the application's entry assembly.
			return _clientVersion ?? (_clientVersion = Assembly.GetExecutingAssembly().GetName().Version);
		}

		public void AfterReceiveReply(ref Message reply, object correlationState)
		{ }

		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{			
			AddClientInformationHeaders(request);
			// Null correlation state, since AfterReceiveReply does nothing with it.
			return null;
		}

		private void AddClientInformationHeaders(Message request)
		{
			AddClientHeaderInformation(request, Tags.Identity.HostName, Environment.MachineName);
			AddClientHeaderInformation(request, Tags.Identity.Version, GetVersionInfo().ToString());
		}

		private static void AddClientHeaderInformation(Message request, string key, object value)
		{
			// FindHeader returns a negative index when the header is absent. A header already set
			// by the caller is kept, and no duplicate is added on a resend.
			var foundHeader = request.Headers.FindHeader(key, Tags.Identity.Namespace);
			if (foundHeader >= 0)
				return;

			var header = MessageHeader.CreateHeader(key, Tags.Identity.Namespace, value);
			request.Headers.Add(header);
		}
	}
}
