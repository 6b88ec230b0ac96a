/*
 * Tests the virtual smartcard agent's entry point and its desktop lock handler, reaching private
 * static fields through reflection. The first test holds the named stop event open while Main
 * runs. The second puts an auto-reset event in place of the sync signal and drives lock and unlock
 * events through the handler.
 */
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Obrotro.Authentication.VirtualSmartcard;
using Obrotro.Authentication.VirtualSmartcard.Agent;
using Xunit;

namespace Tests.ObrotroAuthenticationVirtualSmar.Program075
{
    public class ProgramTests
    {
        [Fact]
        public void ASecondAgentInTheSessionExitsAtOnce()
        {
            // The named event is created before Main runs, so it already exists when Main starts;
            // the test name ties that state to a second agent in the session.
            using (new EventWaitHandle(false, EventResetMode.ManualReset, @"Local\ObrotroVirtualSmartcardAgentStopEvent"))
            {
                Program.Main(new string[0]);
            }
            // _agent still being null shows that Main returned without building an agent.
            Assert.Null(typeof(Program).GetField("_agent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        [Fact]
        public void OnlyAnUnlockAfterALockSyncsAtOnce()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Configuration.VirtualSmartcardHive))
            {
                // This is written to the machine hive before any event is raised, and the last
                // line of the test deletes it again.
                key.SetValue(Configuration.VirtualSmartcardDisconnectOnLock, 0);
            }
            using (var syncNow = new EventWaitHandle(false, EventResetMode.AutoReset))
            {
                typeof(Program).GetField("_syncCertificatesNow", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, syncNow);
                Program.OnDesktopLockEvent(1, DesktopLockDetection.SessionEvent.Unlock);
                Program.OnDesktopLockEvent(1, DesktopLockDetection.SessionEvent.Lock);
                // An unlock with no lock before it, and then the lock itself, both leave the event
                // unset. WaitOne(0) polls without blocking, and because the event is auto-reset, a
                // poll that succeeds also clears it.
                Assert.False(syncNow.WaitOne(0));
                Program.OnDesktopLockEvent(1, DesktopLockDetection.SessionEvent.Unlock);
                Assert.True(syncNow.WaitOne(0));
                // A second unlock in a row does not signal again, so each immediate sync needs a
                // new lock first.
                Program.OnDesktopLockEvent(1, DesktopLockDetection.SessionEvent.Unlock);
                Assert.False(syncNow.WaitOne(0));
            }
            Registry.LocalMachine.DeleteSubKeyTree(Configuration.VirtualSmartcardHive, false);
        }
    }
}
