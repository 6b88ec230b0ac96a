/*
 * Shared helpers for the agent proxy tests. ListLogger keeps log lines in memory, FakeOf<T>
 * answers any interface through a remoting proxy and records its calls, and TestHive creates a
 * throwaway user hive under HKEY_USERS. The four processor subclasses override UserStringSid so
 * the processors read and write that hive. A test creates a TestHive and passes its Sid to a
 * processor along with the settings it should hold. Disposing the hive removes every key created
 * beneath it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent.Proxy;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;

namespace Tests.AgentProxy029
{
    /// <summary>
    /// Each entry is the message with an "E ", "I " or "W " prefix, and codePath is dropped. Every
    /// add locks Lines, so worker threads can log at the same time, and readers must lock the same
    /// list.
    /// </summary>
    internal sealed class ListLogger : ILogger
    {
        public readonly List<string> Lines = new List<string>();
        public void AddException(string codePath, string message) { lock (Lines) Lines.Add("E " + message); }
        public void AddEvent(string codePath, string message) { lock (Lines) Lines.Add("I " + message); }
        public void AddWarning(string codePath, string message) { lock (Lines) Lines.Add("W " + message); }
        public void InitLog() { }
    }

    // An interface answering the named methods with the given functions and every other one with
    // a default value; the calls are recorded.
    internal sealed class FakeOf<T> : RealProxy where T : class
    {
        private readonly Dictionary<string, Func<object[], object>> _answers;
        /// <summary>
        /// Holds each call's method name and argument array in invocation order, added under a lock
        /// on the list.
        /// </summary>
        public readonly List<(string name, object[] args)> Calls = new List<(string, object[])>();

        public FakeOf(Dictionary<string, Func<object[], object>> answers) : base(typeof(T))
        {
            _answers = answers;
        }

        /// <summary>
        /// The cast to T succeeds because the base constructor was given typeof(T).
        /// </summary>
        public T Object => (T)GetTransparentProxy();

        /// <summary>
        /// Answers are looked up by method name alone, so every overload of a name shares one
        /// function. The function receives the raw argument array.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            lock (Calls) Calls.Add((call.MethodName, call.Args));
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            // An unanswered call returns a value type's default instance, for example false for
            // bool and 0 for int. It returns null for reference types and void.
            var result = _answers.TryGetValue(call.MethodName, out var answer) ? answer(call.Args)
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    // A user hive under HKEY_USERS for a made-up SID; Mono has no SID for the process identity, so
    // the processors below are pointed at this hive.
    internal sealed class TestHive : IDisposable
    {
        /// <summary>
        /// The five-digit random suffix, from 10000 to 99999, makes a clash with another hive left
        /// in the registry unlikely, though not impossible.
        /// </summary>
        public readonly string Sid = "S-1-5-21-1000-2000-3000-" + new Random().Next(10000, 99999);

        /// <summary>
        /// A null path creates the hive root itself. The caller owns the returned key and should
        /// dispose it.
        /// </summary>
        public RegistryKey Create(string path = null)
        {
            return Registry.Users.CreateSubKey(path == null ? Sid : Sid + "\\" + path);
        }

        /// <summary>
        /// Returns null when the key does not exist, as well as when the value is missing.
        /// </summary>
        public object Read(string path, string name)
        {
            using (var key = Registry.Users.OpenSubKey(Sid + "\\" + path))
                return key?.GetValue(name);
        }

        public void Dispose()
        {
            // The existence check lets Dispose run before any Create, or a second time, without
            // DeleteSubKeyTree throwing.
            if (Registry.Users.OpenSubKey(Sid) != null) Registry.Users.DeleteSubKeyTree(Sid);
        }
    }

    internal sealed class EnvironmentalProcessor : AgentEnvironmentalSettingsProcessor
    {
        private readonly string _sid;
        /// <summary>
        /// The base constructor still receives the current identity, but UserStringSid below
        /// replaces its SID with the test hive's. Settings are added to CurrentSettings in argument
        /// order.
        /// </summary>
        public EnvironmentalProcessor(string sid, params (string name, string value)[] settings)
            : base(new ListLogger(), new AgentServiceSettings(new ListLogger()), WindowsIdentity.GetCurrent())
        {
            _sid = sid;
            foreach (var s in settings) CurrentSettings.Add(new VUEMEnvironmentalSetting { Name = s.name, Value = s.value });
        }
        protected override string UserStringSid => _sid;
    }

    internal sealed class RegistryValueProcessor : AgentPolicyRegistryValueProcessor
    {
        private readonly string _sid;
        /// <summary>
        /// Takes already-built assigned values and adds them unchanged, unlike the name/value pairs
        /// the other processors wrap.
        /// </summary>
        public RegistryValueProcessor(string sid, params VUEMUserAssignedRegValue[] assigned)
            : base(new ListLogger(), new AgentServiceSettings(new ListLogger()), WindowsIdentity.GetCurrent())
        {
            _sid = sid;
            foreach (var s in assigned) CurrentSettings.Add(s);
        }
        protected override string UserStringSid => _sid;
    }

    internal sealed class SystemUtilitiesProcessor : AgentSystemUtilitiesProcessor
    {
        private readonly string _sid;
        /// <summary>
        /// Same pattern as EnvironmentalProcessor, wrapping each pair as a system utilities
        /// setting.
        /// </summary>
        public SystemUtilitiesProcessor(string sid, params (string name, string value)[] settings)
            : base(new ListLogger(), new AgentServiceSettings(new ListLogger()), WindowsIdentity.GetCurrent())
        {
            _sid = sid;
            foreach (var s in settings) CurrentSettings.Add(new VUEMSystemUtilitiesSetting { Name = s.name, Value = s.value });
        }
        protected override string UserStringSid => _sid;
    }

    internal sealed class KioskProcessor : TransformerPolicyProcessor
    {
        private readonly string _sid;
        /// <summary>
        /// Same pattern, wrapping each pair as a kiosk setting for the transformer policy
        /// processor.
        /// </summary>
        public KioskProcessor(string sid, params (string name, string value)[] settings)
            : base(new ListLogger(), new AgentServiceSettings(new ListLogger()), WindowsIdentity.GetCurrent())
        {
            _sid = sid;
            foreach (var s in settings) CurrentSettings.Add(new VUEMKioskSettings { Name = s.name, Value = s.value });
        }
        protected override string UserStringSid => _sid;
    }
}
