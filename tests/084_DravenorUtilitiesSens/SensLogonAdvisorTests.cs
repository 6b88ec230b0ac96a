/*
 * Checks how the two SENS logon advisors turn subscriber callbacks into their .NET events. Each
 * test attaches handlers that record a line per event, calls the sink interface methods in a fixed
 * order and compares the lines with the expected sequence.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dravenor.Utilities.Sens;
using SensEvents;
using Xunit;

namespace Tests.DravenorUtilitiesSens
{
    // The advisors subscribe through COM when constructed, which Mono lacks; the tests take them
    // uninitialised and call them the way SENS calls a subscriber.
    public class SensLogonAdvisorTests
    {
        [Fact]
        public void SessionCallbacksRaiseTheirOwnEventWithUserAndSession()
        {
            // No constructor runs, so fields keep their default values and only the handlers added
            // here are invoked.
            var advisor = (SensLogonAdvisor2)FormatterServices.GetUninitializedObject(typeof(SensLogonAdvisor2));
            var seen = new List<string>();
            advisor.OnLogon += (s, e) => seen.Add($"logon {e.Username} {e.SessionId}");
            advisor.OnLogoff += (s, e) => seen.Add($"logoff {e.Username} {e.SessionId}");
            advisor.OnSessionDisconnected += (s, e) => seen.Add($"disconnect {e.Username} {e.SessionId}");
            advisor.OnSessionReconnected += (s, e) => seen.Add($"reconnect {e.Username} {e.SessionId}");

            ISensLogon2 sink = advisor;
            sink.Logon(@"DOM\ann", 1);
            // PostShell has no event of its own and must add nothing to the list.
            sink.PostShell(@"DOM\ann", 1);
            sink.SessionDisconnect(@"DOM\ann", 1);
            sink.SessionReconnect(@"DOM\bob", 2);
            sink.Logoff(@"DOM\bob", 2);

            // Each line carries the user name and session ID that its callback was given, in call
            // order.
            Assert.Equal(new[] { @"logon DOM\ann 1", @"disconnect DOM\ann 1", @"reconnect DOM\bob 2", @"logoff DOM\bob 2" }, seen);
        }

        [Fact]
        public void OnlyScreenUnlockRaisesTheLogonAdvisorEvent()
        {
            var advisor = (SensLogonAdvisor)FormatterServices.GetUninitializedObject(typeof(SensLogonAdvisor));
            var seen = new List<string>();
            advisor.OnScreenUnlock += (s, e) => seen.Add(e.Username);

            ISensLogon sink = advisor;
            // Logon and DisplayLock are called as well, yet the expected list holds only the user
            // name from the unlock.
            sink.Logon("ann");
            sink.DisplayLock("ann");
            sink.DisplayUnlock("ann");

            Assert.Equal(new[] { "ann" }, seen);
        }
    }
}
