/*
 * Implements any interface T through a remoting RealProxy. Each call made through Object is logged
 * in Calls with its method name and argument array. It is then answered by the function registered
 * under that method name. Otherwise value-type returns get their zero value, and reference-type or
 * void returns get null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Tests.Claims048
{
    // An interface answering the named methods with the given functions and every other one with
    // a default value; the calls are recorded with their arguments.
    internal sealed class FakeOf<T> : RealProxy where T : class
    {
        private readonly Dictionary<string, Func<object[], object>> _answers;
        public readonly List<(string name, object[] args)> Calls = new List<(string, object[])>();

        public FakeOf(Dictionary<string, Func<object[], object>> answers = null) : base(typeof(T))
        {
            _answers = answers ?? new Dictionary<string, Func<object[], object>>();
        }

        public T Object => (T)GetTransparentProxy();

        /// <summary>
        /// Answers are looked up by method name alone, so all overloads of a name share one
        /// function. Activator.CreateInstance gives the zero value, for example false for bool or 0
        /// for int.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            lock (Calls)
                Calls.Add((call.MethodName, call.Args));
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            var result = _answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args)
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
