/*
 * Drives a pipe elevation handler end to end: Pipe.Request encodes a request, and Pipe.Verdict
 * connects a client to a fresh server stream, lets the handler answer on it and returns the
 * reply's 16-bit verdict. Elevate loads the settings and a single path rule straight into private
 * fields of an ElevationContext, so nothing is read from configuration. Each request names
 * ParentRule, the id every ChildRule carries, and the tests compare the verdicts for pairs of
 * caller and child paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Rules;
using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt.PrivilegeMgmtModel.Settings;
using Xunit;

namespace Tests.Part009
{
    internal sealed class NullLogger : ILogger
    {
        public void AddException(string codePath, string message) { }
        public void AddEvent(string codePath, string message) { }
        public void AddWarning(string codePath, string message) { }
        public void InitLog() { }
    }

    /// <summary>
    /// Sends one request the way the elevation engine does and reads the 2-byte verdict of the reply.
    /// </summary>
    internal static class Pipe
    {
        /// <summary>A 12-byte header, then each field as key, byte length and value.</summary>
        public static byte[] Request(params (ushort key, byte[] value)[] fields)
        {
            var data = new List<byte>(new byte[12]);
            foreach (var f in fields)
            {
                // Key and length take two bytes each in machine byte order; Text(1, "ab") becomes
                // key 1, length 4, then the four UTF-16 bytes.
                data.AddRange(BitConverter.GetBytes(f.key));
                data.AddRange(BitConverter.GetBytes((ushort)f.value.Length));
                data.AddRange(f.value);
            }
            return data.ToArray();
        }

        public static (ushort, byte[]) Text(ushort key, string value) => (key, Encoding.Unicode.GetBytes(value));

        public static short Verdict(Func<NamedPipeServerStream, PipeHandlerBase> handlerFor)
        {
            string name = "t009_" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(name, PipeDirection.InOut))
            using (var client = new NamedPipeClientStream(".", name, PipeDirection.InOut))
            {
                // WaitForConnection blocks, so it runs on another thread while the client connects
                // within 5 seconds; waiting on it makes sure the server side is connected before
                // the handler writes.
                Task connect = Task.Run(() => server.WaitForConnection());
                client.Connect(5000);
                connect.Wait();
                // The request travels in the constructor, so the pipe carries only the reply
                // written during HandleRequest.
                handlerFor(server).HandleRequest();
                byte[] reply = new byte[18];
                int read = 0;
                while (read < 18) read += client.Read(reply, read, 18 - read);
                Assert.Equal("NORK", Encoding.ASCII.GetString(reply, 0, 4));
                // The verdict is the signed short at offset 16.
                return BitConverter.ToInt16(reply, 16);
            }
        }

        /// <summary>
        /// A missing field name makes GetField return null and SetValue throw
        /// NullReferenceException; private fields declared only on a base class are not found by
        /// this lookup.
        /// </summary>
        public static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    public class ElevationHandlerTests
    {
        private static readonly Guid ParentRule = Guid.NewGuid();

        private static short Elevate(IList<WemPrivilegeMgmtSetting> settings, WemPrivilegeMgmtRule rule, string caller, string child)
        {
            var agent = new ElevationContext(new NullLogger(), false);
            Pipe.SetField(agent, "settings", settings);
            Pipe.SetField(agent, "rules", new List<WemPrivilegeMgmtRule> { rule });
            byte[] request = Pipe.Request(Pipe.Text(1, caller), Pipe.Text(2, child), Pipe.Text(0x10, ParentRule.ToString()));
            return Pipe.Verdict(pipe => new PipeElevationHandler(request, request.Length, agent, pipe, new NullLogger(), AgentRequestType.ApplProcessElevationRequest));
        }

        /// <summary>
        /// Start and end default to 000000 and 240000, the full-day window; the time test passes
        /// 000000 to 000001 instead.
        /// </summary>
        private static WemPrivilegeMgmtRule ChildRule(RuleCollectionType collection, int granularControl, string start = "000000", string end = "240000") =>
            new WemPrivilegeMgmtPathRule(1, ParentRule, "parent", null, collection, 1, granularControl, start, end, false, null, 1, null);

        private static readonly List<WemPrivilegeMgmtSetting> On = new List<WemPrivilegeMgmtSetting> { new WemPrivilegeMgmtSetting { Setting = "EnableFeature", Value = "1" } };

        [Fact]
        public void ChildOfAnElevatedParentIsAllowedByTheParentsRule()
        {
            string parent = Path.Combine(Path.GetTempPath(), "app", "parent.exe");
            // An Msi rule with granular control 0 yields 1 even for a child in an unrelated
            // folder.
            Assert.Equal(1, Elevate(On, ChildRule(RuleCollectionType.Msi, 0), parent, @"C:\other\child.exe"));
        }

        [Fact]
        public void NothingIsDecidedWhenTheFeatureIsOffOrTheRuleIsOutOfHours()
        {
            string parent = Path.Combine(Path.GetTempPath(), "app", "parent.exe");
            Assert.Equal(0, Elevate(new List<WemPrivilegeMgmtSetting> { new WemPrivilegeMgmtSetting { Setting = "EnableFeature", Value = "0" } },
                ChildRule(RuleCollectionType.Msi, 0), parent, parent));
            Assert.Equal(0, Elevate(On, ChildRule(RuleCollectionType.Msi, 0, "000000", "000001"), parent, parent));
        }

        [Fact]
        public void SameDirectoryControlAllowsOnlyChildrenBelowTheParentsFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "app");
            string parent = Path.Combine(folder, "parent.exe");
            var rule = ChildRule(RuleCollectionType.Exe, (int)GranCtrlForChildProcessProperties.SameDirectory);

            // With SameDirectory, a child in a subfolder of the parent's folder gets 2, while one
            // in a sibling folder gets 0.
            Assert.Equal(2, Elevate(On, rule, parent, Path.Combine(folder, "sub", "child.exe")));
            Assert.Equal(0, Elevate(On, rule, parent, Path.Combine(Path.GetTempPath(), "elsewhere", "child.exe")));
        }
    }
}
