/*
 * Holds the registration of an RPC service: the interface contract, the concrete service type, and
 * how the object that serves calls is obtained for a connection. A target comes from one fixed
 * instance (RpcService<TContract>), from a type whose constructor is looked up once and compiled
 * into a DynamicMethod, or from a caller delegate adapted to one three-argument shape (connection,
 * accept data, accept tag). The Intercept helpers have Core.InterceptionCompiler generate an
 * interceptor class from a base class and an implementation type. The target is then either that
 * interceptor alone or an interceptor wrapping an inner instance created on each call. ServiceId
 * and DisposeTarget can change only until m_operationInvokers is assigned, which marks the service
 * as bound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket
{
    namespace Rpc
    {
        /// <summary>
        /// Service that either serves every call from one caller-supplied instance or records a
        /// shareTargetFrom name. Both constructors pass false to the base, so DisposeTarget starts
        /// false.
        /// </summary>
        public sealed class RpcService<TContract>
            : RpcService
            where TContract : class
        {
            /// <summary>
            /// Only the name is stored. ServiceType and m_serviceInstance stay unset, so GetTarget
            /// below returns null for a service built this way.
            /// </summary>
            public RpcService(string shareTargetFrom)
                : base(typeof(TContract), false)
            {
                if (shareTargetFrom == null)
                {
                    throw new ArgumentNullException(nameof(shareTargetFrom));
                }

                m_shareTargetFrom = shareTargetFrom;
            }

            /// <summary>
            /// ServiceType is taken from the runtime type of the instance rather than TContract, so
            /// the setter's assignability check runs against the concrete class.
            /// </summary>
            public RpcService(TContract serviceInstance)
                : base(typeof(TContract), false)
            {
                if (serviceInstance is null)
                {
                    throw new ArgumentNullException(nameof(serviceInstance));
                }

                ServiceType = serviceInstance.GetType();
                m_serviceInstance = serviceInstance;
            }

            public string ShareTargetFrom => m_shareTargetFrom;

            /// <summary>
            /// The connection and accept arguments are ignored, so every call gets the same stored
            /// instance.
            /// </summary>
            internal override object GetTarget(
                RpcConnection rpcConnection,
                object        acceptData,
                object        acceptTag)
            {
                return m_serviceInstance;
            }
        }

        /// <summary>
        /// Links an interface contract to the object that serves it: the contract type, service
        /// type, per-call factory, id and dispose flag. Settings guarded by ThrowIfReadOnly freeze
        /// once m_operationInvokers is assigned.
        /// </summary>
        public class RpcService
        {
            /// <summary>
            /// Produces an interceptor type through Core.InterceptionCompiler. Only contractType
            /// and baseClass are required. A null implementationType or serviceId defaults to the
            /// contract type or its Name. Here serviceId only shapes the generated class name,
            /// since it is not passed to the compiler.
            /// </summary>
            static public Type CreateInterceptorClass(
                Type contractType,
                Type baseClass,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                if (contractType is null)
                {
                    throw new ArgumentNullException(nameof(contractType));
                }

                if (baseClass is null)
                {
                    throw new ArgumentNullException(nameof(baseClass));
                }

                if (implementationType is null)
                {
                    implementationType = contractType;
                }

                if (serviceId is null)
                {
                    serviceId = contractType.Name;
                }

                // Without a className, the name is derived from a name-based GUID over all inputs
                // joined with ':', so equal inputs always give the same class name. Hyphens become
                // underscores so the GUID text fits an identifier. className is still null here,
                // so its segment adds nothing.
                if (className is null)
                {
                    className = "ServiceInterceptor_" +
                                contractType.Name +
                                "_" +
                                Rfc4122.GenerateGuidFromName(
                                    contractType.AssemblyQualifiedName +
                                    ":" +
                                    baseClass.AssemblyQualifiedName +
                                    ":" +
                                    serviceId +
                                    ":" +
                                    implementationType.AssemblyQualifiedName +
                                    ":" +
                                    className +
                                    ":" +
                                    interceptorMethodName +
                                    ":" +
                                    allInterfaceMethods.ToString()
                                ).ToString().Replace('-', '_');
                }

                return
                    Core.InterceptionCompiler.Instance.CreateInterceptorClass(
                        className,
                        baseClass,
                        implementationType,
                        interceptorMethodName,
                        allInterfaceMethods,
                        false);
            }

            /// <summary>
            /// Interceptor with no separate inner instance. The generated class goes to the
            /// (contractType, serviceType) constructor, so each target is the interceptor itself,
            /// built through a constructor that CompileServiceInstanceFactory accepts.
            /// </summary>
            static public RpcService Intercept(
                Type contractType,
                Type baseClass,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                // Defaults are resolved here as well because the resolved serviceId is also
                // assigned to ServiceId below, not only used for the class name.
                if (implementationType is null)
                {
                    implementationType = contractType;
                }

                if (serviceId is null)
                {
                    serviceId = contractType.Name;
                }

                var interceptorClass =
                    CreateInterceptorClass(
                        contractType,
                        baseClass,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);

                // ServiceId is set in the initializer, on a new object that is not yet bound, so
                // ThrowIfReadOnly cannot fire.
                return
                    new RpcService(contractType, interceptorClass)
                    {
                        ServiceId = serviceId,
                    };
            }

            /// <summary>
            /// Wraps an inner instance from a parameterless factory. On each GetTarget call the
            /// factory runs first, and its result is passed as the last argument to the compiled
            /// interceptor constructor, so each call yields a new inner object and a new
            /// interceptor.
            /// </summary>
            static public RpcService Intercept(
                Type contractType,
                Type baseClass,
                Func<object> interceptedServiceInstanceFactory,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                if (implementationType is null)
                {
                    implementationType = contractType;
                }

                if (serviceId is null)
                {
                    serviceId = contractType.Name;
                }

                var interceptorClass =
                    CreateInterceptorClass(
                        contractType,
                        baseClass,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);

                // The DynamicMethod is emitted once per service. The lambda below only captures
                // and invokes the delegate on each call.
                var interceptorInstanceFactory =
                    CompileInterceptorInstanceFactory(
                        interceptorClass,
                        contractType);

                return
                    new RpcService(
                        contractType,
                        interceptorClass,
                        (connction, acceptData, acceptTag) => interceptorInstanceFactory(
                            connction,
                            acceptData,
                            acceptTag,
                            interceptedServiceInstanceFactory())
                    )
                    {
                        ServiceId = serviceId,
                    };
            }

            /// <summary>
            /// Same as the overload above, except that the inner factory receives the connection,
            /// so the inner instance can depend on the connection it serves.
            /// </summary>
            static public RpcService Intercept(
                Type contractType,
                Type baseClass,
                Func<RpcConnection, object> interceptedServiceInstanceFactory,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                if (implementationType is null)
                {
                    implementationType = contractType;
                }

                if (serviceId is null)
                {
                    serviceId = contractType.Name;
                }

                var interceptorClass =
                    CreateInterceptorClass(
                        contractType,
                        baseClass,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);

                var interceptorInstanceFactory =
                    CompileInterceptorInstanceFactory(
                        interceptorClass,
                        contractType);

                return
                    new RpcService(
                        contractType,
                        interceptorClass,
                        (connction, acceptData, acceptTag) => interceptorInstanceFactory(
                            connction,
                            acceptData,
                            acceptTag,
                            interceptedServiceInstanceFactory(
                                connction))
                    )
                    {
                        ServiceId = serviceId,
                    };
            }

            /// <summary>
            /// The inner factory here receives the connection, accept data and accept tag, the same
            /// three values the interceptor constructor may receive.
            /// </summary>
            static public RpcService Intercept(
                Type contractType,
                Type baseClass,
                Func<RpcConnection, object, object, object> interceptedServiceInstanceFactory,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                if (implementationType is null)
                {
                    implementationType = contractType;
                }

                if (serviceId is null)
                {
                    serviceId = contractType.Name;
                }

                var interceptorClass =
                    CreateInterceptorClass(
                        contractType,
                        baseClass,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);

                var interceptorInstanceFactory =
                    CompileInterceptorInstanceFactory(
                        interceptorClass,
                        contractType);

                return
                    new RpcService(
                        contractType,
                        interceptorClass,
                        (connction, acceptData, acceptTag) => interceptorInstanceFactory(
                            connction,
                            acceptData,
                            acceptTag,
                            interceptedServiceInstanceFactory(
                                connction,
                                acceptData,
                                acceptTag))
                    )
                    {
                        ServiceId = serviceId,
                    };
            }



            /// <summary>
            /// Forwards typeof(TContract) and typeof(TBase) to the non-generic Intercept overload
            /// that takes no factory.
            /// </summary>
            static public RpcService Intercept<TContract, TBase>(
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                return
                    Intercept(
                        typeof(TContract),
                        typeof(TBase),
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);
            }

            /// <summary>
            /// Forwards typeof(TContract), typeof(TBase) and the factory to the matching
            /// non-generic overload. The two generic overloads below do the same for the other
            /// factory shapes.
            /// </summary>
            static public RpcService Intercept<TContract, TBase>(
                Type contractType,
                Type baseClass,
                Func<object> interceptedServiceInstanceFactory,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                return
                    Intercept(
                        typeof(TContract),
                        typeof(TBase),
                        interceptedServiceInstanceFactory,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);
            }

            static public RpcService Intercept<TContract, TBase>(
                Type contractType,
                Type baseClass,
                Func<RpcConnection, object> interceptedServiceInstanceFactory,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                return
                    Intercept(
                        typeof(TContract),
                        typeof(TBase),
                        interceptedServiceInstanceFactory,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);
            }

            static public RpcService Intercept<TContract, TBase>(
                Type contractType,
                Type baseClass,
                Func<RpcConnection, object, object, object> interceptedServiceInstanceFactory,
                string serviceId = null,
                Type implementationType = null,
                string className = null,
                string interceptorMethodName = "Forward",
                bool allInterfaceMethods = true)
            {
                return
                    Intercept(
                        typeof(TContract),
                        typeof(TBase),
                        interceptedServiceInstanceFactory,
                        serviceId,
                        implementationType,
                        className,
                        interceptorMethodName,
                        allInterfaceMethods);
            }



            /// <summary>
            /// Targets are created from serviceType through a constructor found once and compiled.
            /// If none of the three accepted constructors exists, construction fails here rather
            /// than when a call arrives.
            /// </summary>
            public RpcService(
                Type contractType,
                Type serviceType)
                : this(contractType, true)
            {
                if (serviceType is null)
                {
                    throw new ArgumentNullException(nameof(serviceType));
                }

                // ServiceType must be assigned first. Its setter checks the type against the
                // contract, and CompileServiceInstanceFactory reads m_serviceType, which is still
                // null before this line.
                ServiceType = serviceType;
                m_serviceInstanceFactory = CompileServiceInstanceFactory(m_serviceType);
            }

            /// <summary>
            /// Adapts a parameterless factory to the three-argument shape kept in
            /// m_serviceInstanceFactory, dropping the connection and accept values. serviceType is
            /// checked against the contract but is not used to create instances.
            /// </summary>
            public RpcService(
                Type contractType,
                Type serviceType,
                Func<object> serviceInstanceFactory)
                : this(contractType, true)
            {
                if (serviceType is null)
                {
                    throw new ArgumentNullException(nameof(serviceType));
                }

                if (serviceInstanceFactory is null)
                {
                    throw new ArgumentNullException(nameof(serviceInstanceFactory));
                }

                ServiceType = serviceType;
                m_serviceInstanceFactory =
                    (RpcConnection connction, object acceptData, object acceptTag) =>
                    {
                        return serviceInstanceFactory();
                    };
            }

            /// <summary>
            /// Same adaptation, passing on only the connection.
            /// </summary>
            public RpcService(
                Type contractType,
                Type serviceType,
                Func<RpcConnection, object> serviceInstanceFactory)
                : this(contractType, true)
            {
                if (serviceType is null)
                {
                    throw new ArgumentNullException(nameof(serviceType));
                }

                if (serviceInstanceFactory is null)
                {
                    throw new ArgumentNullException(nameof(serviceInstanceFactory));
                }

                ServiceType = serviceType;
                m_serviceInstanceFactory =
                    (RpcConnection connction, object acceptData, object acceptTag) =>
                    {
                        return serviceInstanceFactory(connction);
                    };
            }

            /// <summary>
            /// The factory already has the stored shape and is kept as given.
            /// </summary>
            public RpcService(
                Type contractType,
                Type serviceType,
                Func<RpcConnection, object, object, object> serviceInstanceFactory)
                : this(contractType, true)
            {
                if (serviceType is null)
                {
                    throw new ArgumentNullException(nameof(serviceType));
                }

                if (serviceInstanceFactory is null)
                {
                    throw new ArgumentNullException(nameof(serviceInstanceFactory));
                }

                ServiceType = serviceType;
                m_serviceInstanceFactory = serviceInstanceFactory;
            }

            /// <summary>
            /// All constructors chain here. The contract must be a non-null interface, and
            /// ServiceId defaults to its Name, for example "IChat" for an interface named IChat. No
            /// service type or factory is set at this point.
            /// </summary>
            internal RpcService(
                Type contractType,
                bool disposeTarget = true)
            {
                if (contractType is null)
                {
                    throw new ArgumentNullException(nameof(contractType));
                }

                if (!contractType.IsInterface)
                {
                    throw new ArgumentException(nameof(contractType) + " must be an interface", nameof(contractType));
                }

                m_contractType = contractType;
                m_serviceId = contractType.Name;
                m_disposeTarget = disposeTarget;
            }

            private RpcService()
            {
            }

            public Type ContractType => m_contractType;

            public Type ServiceType
            {
                get
                {
                    return m_serviceType;
                }

                internal set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value));
                    }

                    // The contract itself or any type implementing it passes; anything else
                    // throws. m_contractType is always set first, because every constructor that
                    // reaches this setter chains to the internal constructor.
                    if (!m_contractType.IsAssignableFrom(value))
                    {
                        throw new ArgumentException("The specified service instance must implement TContract", nameof(value));
                    }

                    m_serviceType = value;
                }
            }

            public string ServiceId
            {
                get
                {
                    return m_serviceId;
                }

                set
                {
                    // Null and '*' checks run before ThrowIfReadOnly, so such values raise an
                    // argument error even on a bound service.
                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value));
                    }

                    // Ordinal comparison, so only a literal leading '*' is rejected, whatever the
                    // current culture.
                    if (value.StartsWith("*", StringComparison.Ordinal))
                    {
                        throw new ArgumentException("ServiceId cannot start with \"*\".", nameof(value));
                    }

                    ThrowIfReadOnly();
                    m_serviceId = value;
                }
            }

            public bool DisposeTarget
            {
                get
                {
                    return m_disposeTarget;
                }

                // Like ServiceId, this can change only until the service is bound.
                set
                {
                    ThrowIfReadOnly();
                    m_disposeTarget = value;
                }
            }

            /// <summary>
            /// Not guarded by ThrowIfReadOnly, so unlike ServiceId and DisposeTarget it can still
            /// change after binding.
            /// </summary>
            public object Tag { get; set; }

            /// <summary>
            /// RpcService&lt;TContract&gt; overrides this. The base version calls the stored
            /// factory, so it needs a factory set by one of the public constructors.
            /// </summary>
            internal virtual object GetTarget(
                RpcConnection rpcConnection,
                object        acceptData,
                object        acceptTag)
            {
                return m_serviceInstanceFactory(rpcConnection, acceptData, acceptTag);
            }

            /// <summary>
            /// Emits a DynamicMethod (connection, acceptData, acceptTag) → object that calls one
            /// constructor of targetType. It is attached to targetType with skipVisibility true, so
            /// non-public constructors work. The first match in the order (RpcConnection, object,
            /// object), (RpcConnection), () is used. For example, a class with both () and
            /// (RpcConnection) gets the connection.
            /// </summary>
            private static Func<RpcConnection, object, object, object>
            CompileServiceInstanceFactory(Type targetType)
            {
                var method = new DynamicMethod(
                    targetType.FullName + ".CreateInstance",
                    typeof(object),
                    new[] { typeof(RpcConnection), typeof(object), typeof(object) },
                    targetType,
                    true);

                var il = method.GetILGenerator();

                var ctor =
                    targetType.GetConstructor(
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null,
                        new[] { typeof(RpcConnection), typeof(object), typeof(object) },
                        null);
                // Each branch pushes exactly the arguments its constructor takes, in order, and
                // Newobj below consumes them.
                if (ctor != null)
                {
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Ldarg_2);
                }
                else
                {
                    ctor =
                        targetType.GetConstructor(
                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                            null,
                            new[] { typeof(RpcConnection) },
                            null);
                    // Only argument 0, the connection, is pushed; the accept values are dropped.
                    if (ctor != null)
                    {
                        il.Emit(OpCodes.Ldarg_0);
                    }
                    else
                    {
                        ctor =
                            targetType.GetConstructor(
                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                                null,
                                Array.Empty<Type>(),
                                null);
                        // For the parameterless constructor nothing is pushed. If that constructor
                        // is missing too, the error lists all three accepted signatures.
                        if (ctor is null)
                        {
                            throw
                                new InvalidOperationException(
                                    string.Format(
                                        CultureInfo.CurrentCulture,
                                        "Class: \"{0}\" should have at least one of: \n   .ctor()\n   .ctor(RpcConnection rpcConnection)\n   .ctor(RpcConnection rpcConnection, object acceptData, object acceptTag)",
                                        targetType.FullName
                                        )
                                    );
                        }
                    }
                }

                il.Emit(OpCodes.Newobj, ctor);
                il.Emit(OpCodes.Ret);

                // The delegate is created once and reused, and each call builds a new object.
                return (Func<RpcConnection, object, object, object>)method.CreateDelegate(typeof(Func<RpcConnection, object, object, object>));
            }

            /// <summary>
            /// Same technique for interceptor classes, with a fourth argument carrying the inner
            /// instance. Constructor parameters must match interceptedContractType exactly. The
            /// order is four-argument (pushes 0–3), then (RpcConnection, contract) (pushes 0 and
            /// 3), then (contract) (pushes only 3).
            /// </summary>
            private static Func<RpcConnection, object, object, object, object>
            CompileInterceptorInstanceFactory(Type targetType, Type interceptedContractType)
            {
                var method = new DynamicMethod(
                    targetType.FullName + ".CreateInstance",
                    typeof(object),
                    new[] { typeof(RpcConnection), typeof(object), typeof(object), typeof(object) },
                    targetType,
                    true);

                var il = method.GetILGenerator();

                var ctor =
                    targetType.GetConstructor(
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                        null,
                        new[] { typeof(RpcConnection), typeof(object), typeof(object), interceptedContractType },
                        null);
                if (ctor != null)
                {
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Ldarg_2);
                    il.Emit(OpCodes.Ldarg_3);
                }
                else
                {
                    ctor =
                        targetType.GetConstructor(
                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                            null,
                            new[] { typeof(RpcConnection), interceptedContractType },
                            null);
                    if (ctor != null)
                    {
                        il.Emit(OpCodes.Ldarg_0);
                        il.Emit(OpCodes.Ldarg_3);
                    }
                    else
                    {
                        ctor =
                            targetType.GetConstructor(
                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                                null,
                                new[] { interceptedContractType },
                                null);
                        if (ctor != null)
                        {
                            il.Emit(OpCodes.Ldarg_3);
                        }
                        else
                        {
                            throw
                                new InvalidOperationException(
                                    string.Format(
                                        CultureInfo.CurrentCulture,
                                        "Class: \"{0}\" should have at least one of: \n   .ctor({1} implementation)\n   .ctor(RpcConnection rpcConnection, {1} implementation)\n   .ctor(RpcConnection rpcConnection, object acceptData, object acceptTag, {1} implementation)",
                                        targetType.FullName,
                                        interceptedContractType.Name
                                        )
                                    );
                        }
                    }
                }

                il.Emit(OpCodes.Newobj, ctor);
                il.Emit(OpCodes.Ret);

                return (Func<RpcConnection, object, object, object, object>)method.CreateDelegate(typeof(Func<RpcConnection, object, object, object, object>));
            }

            /// <summary>
            /// A non-null m_operationInvokers is the only bound marker checked. Once it is set,
            /// ServiceId and DisposeTarget can no longer change through their setters.
            /// </summary>
            private void ThrowIfReadOnly()
            {
                if (m_operationInvokers != null)
                {
                    throw new InvalidOperationException("This " + nameof(RpcService) + " object is has already been bound");
                }
            }


            readonly Type     m_contractType = null;
            Type              m_serviceType = null;
            /// <summary>
            /// Backing field of ServiceId. Assigning it directly skips the null, '*' and read-only
            /// checks.
            /// </summary>
            internal string   m_serviceId = null;
            internal int      m_serviceIndex;
            /// <summary>
            /// Three-argument factory used by the base GetTarget. It stays unset for
            /// RpcService&lt;TContract&gt;, which returns m_serviceInstance instead.
            /// </summary>
            internal Func<RpcConnection, object, object, object>
                              m_serviceInstanceFactory = null;
            /// <summary>
            /// Assigned only by the instance constructor of RpcService&lt;TContract&gt;.
            /// </summary>
            internal object   m_serviceInstance = null;
            /// <summary>
            /// Null until the service is bound; once non-null, ThrowIfReadOnly rejects further
            /// changes.
            /// </summary>
            internal Dictionary<string, OperationInvoker>
                              m_operationInvokers = null;
            internal string   m_shareTargetFrom = null;
            internal RpcService
                              m_sharedTargetService = null;
            /// <summary>
            /// True for services from the public constructors and false for
            /// RpcService&lt;TContract&gt;.
            /// </summary>
            private bool      m_disposeTarget;
        }
    }
}
