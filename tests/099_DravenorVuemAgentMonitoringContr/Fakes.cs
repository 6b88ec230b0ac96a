/*
 * Shared test doubles for the monitoring controller tests. ListLogger collects logged messages,
 * and FakeProvider stands in for the local database provider and records each call. Agent.Settings
 * wires such a provider into a service settings object; the controllers under test then run on
 * their own threads while the test polls for results with Agent.WaitFor. The logger lists and the
 * call list are appended under locks because those threads write to them while the test reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;

namespace Tests.Monitoring099
{
    /// <summary>
    /// Only the message text is kept and codePath is dropped, so tests match on messages alone.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        public readonly List<string> Exceptions = new List<string>();
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> Events = new List<string>();
        public void AddException(string codePath, string message) { lock (Exceptions) Exceptions.Add(message); }
        public void AddEvent(string codePath, string message) { lock (Events) Events.Add(message); }
        public void AddWarning(string codePath, string message) { lock (Warnings) Warnings.Add(message); }
        public void InitLog() { }
    }

    // The local database provider behind the agent's local data repository: named methods answer
    // with the given functions, lists come back empty, everything else with a default; calls are
    // recorded with their arguments.
    internal sealed class FakeProvider : RealProxy
    {
        /// <summary>
        /// Canned answers are keyed by method name, so overloads share one entry.
        /// </summary>
        private readonly Dictionary<string, Func<object[], object>> _answers;
        public readonly List<(string name, object[] args)> Calls = new List<(string, object[])>();

        public FakeProvider(Dictionary<string, Func<object[], object>> answers = null) : base(typeof(IAgentLocalDataProvider))
        {
            _answers = answers ?? new Dictionary<string, Func<object[], object>>();
        }

        /// <summary>
        /// Each read returns the transparent proxy; every interface call on it reaches Invoke
        /// below.
        /// </summary>
        public IAgentLocalDataProvider Object => (IAgentLocalDataProvider)GetTransparentProxy();

        public List<object[]> CallsTo(string name)
        {
            // Returns the argument arrays of every recorded call with that exact name, in call
            // order, copied out under the lock.
            lock (Calls) return Calls.Where(c => c.name == name).Select(c => c.args).ToList();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Every call is recorded before it is answered, including calls answered from
            // _answers.
            lock (Calls) Calls.Add((call.MethodName, call.Args));
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object result;
            // Answers are chosen in order: the canned function, then true for bool, then an empty
            // List<T> for generic reference types (T is the first generic argument, so a
            // List<LocalUploadHistoryEntry> return gets an empty list), then the default for other
            // value types such as 0 or DateTime.MinValue, and finally null for void, strings and
            // other reference types.
            if (_answers.TryGetValue(call.MethodName, out var answer)) result = answer(call.Args);
            else if (returnType == typeof(bool)) result = true;
            else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() != typeof(Nullable<>) && !returnType.IsValueType)
                result = Activator.CreateInstance(typeof(List<>).MakeGenericType(returnType.GetGenericArguments()[0]));
            else result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            // No out arguments are returned, and the call's logical call context is passed back
            // unchanged.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    internal static class Agent
    {
        // Service settings as the host builds them, with the given monitoring and optimization
        // switches ("1") and a local database behind the provider.
        public static AgentServiceSettings Settings(ILogger logger, FakeProvider provider, string[] switches = null, string[] utilities = null)
        {
            var settings = new AgentServiceSettings(logger);
            // Each switch is either "Name" or "Name=Value"; without '=' the value is "1", so "X"
            // turns X on and "X=30" sets it to 30.
            settings.SystemMonitoring.ProcessFromRawValues((switches ?? new string[0]).Select(name => new VUEMSystemMonitoringSetting { Name = name.Split('=')[0], Value = name.Contains("=") ? name.Split('=')[1] : "1" }).ToList());
            // The same utility names feed both CPU management and memory management.
            settings.CpuManagement.ProcessFromRawValues((utilities ?? new string[0]).Select(name => new VUEMSystemUtilitiesSetting { Name = name, Value = "1" }).ToList());
            settings.MemoryManagement.ProcessFromRawValues((utilities ?? new string[0]).Select(name => new VUEMSystemUtilitiesSetting { Name = name, Value = "1" }).ToList());
            // A null provider is replaced by a fresh FakeProvider that answers every call with
            // defaults.
            settings.InitializeLocalDatabaseRepository((provider ?? new FakeProvider()).Object);

            // SystemMonitoringValues lists System32 in its constructor, which Mono has not: its
            // queues and tables are set up before that, so keep the instance the constructor left.
            var monitoring = (SystemMonitoringValues)FormatterServices.GetUninitializedObject(typeof(SystemMonitoringValues));
            // ConstructorInfo.Invoke with a target runs the constructor on the instance already
            // allocated, so whatever the constructor set up before throwing stays on monitoring.
            try { typeof(SystemMonitoringValues).GetConstructor(Type.EmptyTypes).Invoke(monitoring, null); }
            catch (TargetInvocationException) { }
            // Replaces the private field by reflection; if the field were renamed, GetField would
            // return null and this line would throw.
            typeof(AgentServiceSettings).GetField("systemMonitoringValues", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, monitoring);
            return settings;
        }

        /// <summary>
        /// Checks the condition first, then again every 20 ms. It returns true as soon as the
        /// condition holds, and false once the deadline (5 s by default) has passed with it still
        /// false.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
