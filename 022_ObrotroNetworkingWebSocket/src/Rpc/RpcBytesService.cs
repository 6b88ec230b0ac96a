/*
 * Registers a byte-receiver type with a factory that builds a receiver from a connection, accept
 * data and accept tag. Each delegate-taking constructor adapts its delegate to that three-argument
 * shape, dropping the arguments the caller's factory does not take. The parameterless constructor
 * instead compiles a factory that calls one of TService's own constructors. GetTarget simply
 * invokes the stored factory.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Obrotro.Networking.WebSocket.Rpc
{
	public sealed class RpcBytesService<TService> : RpcBytesService
		where TService : class, IRpcBytesReceiver
	{
		private readonly Func<RpcConnection, object, object, IRpcBytesReceiver> m_serviceInstanceFactory;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RpcBytesService()
		{
			m_serviceInstanceFactory = CompileServiceInstanceFactory(typeof(TService));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RpcBytesService(Func<RpcConnection, IRpcBytesReceiver> serviceInstanceFactory)
		{
			// The caller's factory is captured, so each GetTarget call reaches it with the
			// connection only.
			m_serviceInstanceFactory = new Func<RpcConnection, object, object, IRpcBytesReceiver>((connction, acceptData, acceptTag) => serviceInstanceFactory(connction));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RpcBytesService(Func<RpcConnection, object, IRpcBytesReceiver> serviceInstanceFactory)
		{
			m_serviceInstanceFactory = new Func<RpcConnection, object, object, IRpcBytesReceiver>((connction, acceptData, acceptTag) => serviceInstanceFactory(connction, acceptData));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RpcBytesService(Func<RpcConnection, object, object, IRpcBytesReceiver> serviceInstanceFactory)
		{
			m_serviceInstanceFactory = new Func<RpcConnection, object, object, IRpcBytesReceiver>((connction, acceptData, acceptTag) => serviceInstanceFactory(connction, acceptData, acceptTag));
		}

		public override Type ServiceType
		{
			get { return typeof(TService); }
		}

		internal override IRpcBytesReceiver GetTarget(RpcConnection rpcConnection, object acceptData, object acceptTag)
		{
			return m_serviceInstanceFactory(rpcConnection, acceptData, acceptTag);
		}

		private static Func<RpcConnection, object, object, IRpcBytesReceiver> CompileServiceInstanceFactory(Type targetType)
		{
			// Owning the method by the target type and skipping visibility checks lets the
			// generated code call non-public constructors.
			var method = new DynamicMethod(targetType.FullName + ".CreateInstance", typeof(IRpcBytesReceiver), new[] { typeof(RpcConnection), typeof(object), typeof(object) }, targetType, true);
			var ilGenerator = method.GetILGenerator();
			// Constructors are tried in order: (RpcConnection, object, object), then
			// (RpcConnection), then parameterless; each Ldarg pushes one argument the chosen
			// constructor takes, in order.
			var constructor = targetType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(RpcConnection), typeof(object), typeof(object) }, null);

			if (constructor != null)
			{
				ilGenerator.Emit(OpCodes.Ldarg_0);
				ilGenerator.Emit(OpCodes.Ldarg_1);
				ilGenerator.Emit(OpCodes.Ldarg_2);
			}
			else
			{
				constructor = targetType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(RpcConnection) }, null);
				if (constructor != null)
				{
					ilGenerator.Emit(OpCodes.Ldarg_0);
				}
				else
				{
					constructor = targetType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

					// With none of the three signatures present, the factory cannot be built and
					// construction of RpcBytesService fails here.
					if (constructor == null)
					{
						throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Class: \"{0}\" should have either a default constructor or a constructor taking an RPC Connection as parameter", targetType.FullName));
					}
				}
			}
			// Newobj consumes the pushed arguments, leaving just the new instance for Ret; for the
			// one-argument constructor the accept data and tag are ignored.
			ilGenerator.Emit(OpCodes.Newobj, constructor);
			ilGenerator.Emit(OpCodes.Ret);
			return (Func<RpcConnection, object, object, IRpcBytesReceiver>)method.CreateDelegate(typeof(Func<RpcConnection, object, object, IRpcBytesReceiver>));
		}
	}

	public abstract class RpcBytesService
	{
		public abstract Type ServiceType { get; }

		internal abstract IRpcBytesReceiver GetTarget(RpcConnection rpcConnection, object acceptData, object acceptTag);
	}
}
