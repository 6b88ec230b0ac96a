/*
 * Creates WCF channels to an agent over either net.tcp on a fixed port or a named pipe, depending
 * on which constructor was used. Every channel comes from one ChannelFactory that is built lazily
 * and shared. Each GetChannel call returns a new channel, which the caller is responsible for.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dravenor.Common.Data
{
	public abstract class BaseWcfClient<T> where T : class
	{
		/// <summary>
		/// Volatile for the double-checked lazy initialization in ServiceFactory.
		/// </summary>
		private volatile ChannelFactory<T> _serviceFactory;

		private readonly int _agentPort;

		private readonly Binding _agentBinding;

		private readonly string _pipeHost;

		private readonly string _pipePath;

		private readonly object _serviceInitializationLock = new object();

		/// <summary>
		/// TCP mode: only the port is stored, and the pipe host and path stay null.
		/// </summary>
		protected BaseWcfClient(Binding agentBinding, int agentPort)
		{
			_agentBinding = agentBinding;
			_agentPort = agentPort;
		}

		protected BaseWcfClient(Binding agentBinding, string host, string path)
		{
			_agentBinding = agentBinding;
			_pipeHost = host;
			_pipePath = path;
		}

		/// <summary>
		/// Checking once outside the lock and again inside it builds the factory exactly once, even
		/// when several threads race on the first access.
		/// </summary>
		protected ChannelFactory<T> ServiceFactory
		{
			get
			{
				if (_serviceFactory == null)
				{
					lock (_serviceInitializationLock)
					{
						if (_serviceFactory == null)
						{
							_serviceFactory = new ChannelFactory<T>(_agentBinding);
						}
					}
				}

				return _serviceFactory;
			}
		}

		public T GetChannel(IPAddress agentAddress)
		{
			var address = agentAddress.ToString();
			return GetChannel(address);
		}

		public T GetChannel(string address)
		{
			var agentEndPoint = new UriBuilder(Uri.UriSchemeNetTcp, address, _agentPort).ToString();
			return ServiceFactory.CreateChannel(new EndpointAddress(agentEndPoint));
		}

		public T GetChannel()
		{
			var agentEndPoint = new UriBuilder(Uri.UriSchemeNetPipe, _pipeHost, -1, _pipePath);
			return ServiceFactory.CreateChannel(new EndpointAddress(agentEndPoint.ToString()));
		}
	}
}
