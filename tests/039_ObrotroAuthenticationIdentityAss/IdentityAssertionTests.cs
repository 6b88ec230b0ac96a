/*
 * Checks two parts of the credential services: the in-session pipe handler that answers
 * smartcard-handle requests, and a private selector that parses credential data and runs work
 * under a timeout. The constructor points the configuration's base key at a fresh HKCU subkey
 * holding two server addresses. Dispose forgets the tracked session for this test's SID, resets
 * the base key and deletes the subkey. The collection attribute stops these tests from running in
 * parallel with others in the same collection, which change the same static base key. The
 * selector's private members are reached by reflection.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Obrotro.Authentication.IdentityAssertion;
using Obrotro.Authentication.UserCredentialServices;
using Obrotro.Authentication.UserCredentialServices.RegistryWrapper;
using Xunit;
using ErrorCode = Obrotro.Authentication.UserCredentialServices.RequestSmartcardHandleMessage.ErrorCode;
using Configuration = Obrotro.Authentication.UserCredentialServices.Configuration;

namespace Tests.ObrotroAuthenticationIdentityAss
{
    /// <summary>
    /// The configured credential servers come from the policy key under a test root in HKCU.
    /// </summary>
    [Collection("Configuration.BaseKey")]
    public class IdentityAssertionTests : IDisposable
    {
        /// <summary>
        /// Adapts a live registry key to the configuration's key interface. It wraps each opened
        /// subkey in turn and returns null when a subkey does not exist.
        /// </summary>
        class Key : IRegistryKey
        {
            private readonly RegistryKey _key;
            public Key(RegistryKey key) { _key = key; }
            public IRegistryKey OpenSubKey(string name) { var k = _key.OpenSubKey(name); return k == null ? null : new Key(k); }
            public object GetValue(string name) => _key.GetValue(name);
            public string[] GetValueNames() => _key.GetValueNames();
            public void Close() => _key.Close();
            public void Dispose() => _key.Dispose();
        }

        /// <summary>
        /// A unique root per test instance keeps runs from reading or overwriting each other's
        /// registry data.
        /// </summary>
        private readonly string _root = @"Software\T039_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// A random relative ID lowers the chance of sharing an entry in the static session tracker
        /// with another test.
        /// </summary>
        private readonly SecurityIdentifier _sid = new SecurityIdentifier("S-1-5-21-1-2-3-" + new Random().Next(1000, 100000));

        public IdentityAssertionTests()
        {
            Configuration.ChangeBaseKey(new Key(Registry.CurrentUser.CreateSubKey(_root)));
            using (var key = Registry.CurrentUser.CreateSubKey(_root + @"\" + Configuration.RegistryKeyAddresses))
            {
                // Address1 and Address3 are set, but Address2 is not. The selector test relies on
                // this: C selects the third slot at index 2, and B selects the empty second slot.
                key.SetValue("Address1", "fas1.test");
                key.SetValue("Address3", "fas3.invalid");
            }
        }

        public void Dispose()
        {
            SessionTracker.Remove(_sid);
            Configuration.ChangeBaseKey(null);
            Registry.CurrentUser.DeleteSubKeyTree(_root, false);
        }

        private RequestSmartcardHandleMessage Request()
        {
            var request = new RequestSmartcardHandleMessage { CertificateThumbprint = "AB", ProcessId = 42, ProcessName = "app" };
            // The handler fills Error, UcsAddress and SmartcardHandle on the request object in
            // place, which is why the same object is returned.
            InSessionPipeService.ProcessRequest(request, _sid);
            return request;
        }

        [Fact]
        public void HandleRequestNeedsATrackedLogonOnAConfiguredReachableServer()
        {
            // With no tracked logon for the SID, the request fails as an invalid handle.
            Assert.Equal(ErrorCode.InvalidHandle, Request().Error);

            SessionTracker.Store(_sid, new SessionTracker { UcsAddress = "other.test", UcsHandle = "cookie", UserName = "u" });
            var reply = Request();
            // A tracked logon whose server is not among the configured addresses is refused. Its
            // address is still reported, and no handle is given.
            Assert.Equal((ErrorCode.ProgramNotAuthorized, "other.test", null), (reply.Error, reply.UcsAddress, reply.SmartcardHandle));

            SessionTracker.Store(_sid, new SessionTracker { UcsAddress = "FAS3.invalid", UcsHandle = "cookie", UserName = "u" });
            reply = Request();
            // FAS3.invalid matches the configured fas3.invalid despite the different case. So the
            // request passes the authorization step and fails only when it tries to reach the
            // server.
            Assert.Equal((ErrorCode.FailedCommunication, "FAS3.invalid", null), (reply.Error, reply.UcsAddress, reply.SmartcardHandle));

            SessionTracker.Remove(_sid);
            // Once the tracked logon is removed, the handler answers invalid handle again.
            Assert.Equal(ErrorCode.InvalidHandle, Request().Error);
        }

        private static readonly Type Selector = typeof(HdxCredentialSelector);

        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                // The binding flags cover both instance and static non-public members. This lets
                // one helper call ProcessCredentialData on an instance and RunWithTimeout with a
                // null target.
                return Selector.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception from the reflection wrapper so that Assert.Throws
                // sees the exception the method itself threw.
                throw e.InnerException;
            }
        }

        private static object Get(object target, string property) =>
            Selector.GetProperty(property, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        [Fact]
        public void CredentialDataLetterPicksTheServerByIndexAndTheRestIsTheCookie()
        {
            // The constructor's caller check needs COM, so the selector's state is set up as the
            // constructor leaves it.
            var selector = FormatterServices.GetUninitializedObject(Selector);
            // GetUninitializedObject runs no constructor and no field initializers, so the lock
            // object the methods use has to be set by hand.
            Selector.GetField("_stateLock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(selector, new object());

            Call(selector, "ProcessCredentialData", "Cxyz");
            var server = (FederatedAuthenticationServer)Get(selector, "UcsAddress");
            // For Cxyz, the first character picks the server at index 2 (fas3.invalid), and the
            // rest, xyz, becomes the cookie.
            Assert.Equal((2, "fas3.invalid", "xyz"), (server.Index, server.Address, Get(selector, "Cookie")));

            Call(selector, "ProcessCredentialData", "Bxyz");
            // B points at the second slot, which has no configured address, so no server is
            // selected.
            Assert.Null(Get(selector, "UcsAddress"));

            Call(selector, "ProcessCredentialData", "Axyz");
            Call(selector, "ProcessCredentialData", "");
            // After a valid letter has selected a server, an empty string clears the selection
            // again.
            Assert.Null(Get(selector, "UcsAddress"));
        }

        [Fact]
        public void WorkerFailuresAndTimeoutsReachTheCallerAsLogonCspException()
        {
            Action fail = () => throw new InvalidOperationException("down");
            // The lambda is rebuilt as a delegate of the private FunctionWithTimeout type so
            // reflection can pass it. With no timeout given, the work still runs, and its failure
            // comes back wrapped as the inner exception.
            var failure = Assert.Throws<LogonCspException>(() => Call(null, "RunWithTimeout", Delegate.CreateDelegate(
                Selector.GetNestedType("FunctionWithTimeout", BindingFlags.NonPublic), fail.Target, fail.Method), null));
            Assert.IsType<InvalidOperationException>(failure.InnerException);

            Action hang = () => Thread.Sleep(2000);
            // The 2-second sleep outlasts the 100 ms limit, so the timeout path is taken. It is
            // reported as an internal error rather than with an inner cause.
            var timeout = Assert.Throws<LogonCspException>(() => Call(null, "RunWithTimeout", Delegate.CreateDelegate(
                Selector.GetNestedType("FunctionWithTimeout", BindingFlags.NonPublic), hang.Target, hang.Method), TimeSpan.FromMilliseconds(100)));
            Assert.Equal(LogonCspException.ErrorCodes.InternalError, timeout.ErrorCode);
        }
    }
}
