/*
 * Drives CertificateAuthorization.PromptForAuthorization under each consent scope, answering its
 * SecurityPrompt automatically and counting how often it appears. Policy values are written with
 * Fixture.SetPolicy before each call sequence. Fixture.ServeBroker answers the handle requests,
 * and waiting on its task checks that the expected number of requests arrived.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Obrotro.Authentication.VirtualSmartcard.Agent;
using Xunit;

namespace Tests.ObrotroAuthenticationVirtualSmar
{
    /// <summary>
    /// CertificateAuthorization asks through the SecurityPrompt dialog; a handler on the dialog's
    /// own message loop presses one of its buttons.
    /// </summary>
    public class ConsentTests : IClassFixture<Fixture>
    {
        /// <summary>
        /// Counts prompts answered by Ask. A new instance per test means it starts at zero in each.
        /// </summary>
        private int _prompts;

        private CertificateAuthorization Ask(string thumbprint, int processId, string button)
        {
            EventHandler press = (s, e) =>
            {
                // Idle fires while the prompt's message loop waits. The visible prompt is found
                // there, and the button with the given control name is clicked.
                var prompt = Application.OpenForms.OfType<SecurityPrompt>().FirstOrDefault(f => f.Visible);
                if (prompt != null)
                {
                    _prompts++;
                    ((Button)prompt.Controls[button]).PerformClick();
                }
            };
            Application.Idle += press;
            try
            {
                return CertificateAuthorization.PromptForAuthorization(thumbprint, processId, @"C:\Apps\tool.exe");
            }
            finally
            {
                // Unhooked in finally so a stale handler never clicks a later prompt.
                Application.Idle -= press;
            }
        }

        [Fact]
        public void PerProcessConsentIsAskedPerProcessAndRefusalDenies()
        {
            Fixture.SetPolicy("ConsentScope", "PerProcess");
            Fixture.SetPolicy("ConsentTimeout", "-1");
            Fixture.SetPolicy("Address1", "fas1.test", Obrotro.Authentication.UserCredentialServices.Configuration.RegistryKeyAddresses);
            var broker = Fixture.ServeBroker(2, "fas1.test");

            // Cancel refuses: the result is null, and no broker request is made.
            Assert.Null(Ask("A1", 10, "Cancel"));
            var granted = Ask("A1", 10, "OK");
            Assert.Equal(("handle1", "fas1.test"), (granted.InSessionFasHandle, granted.UserCredentialService.Address));
            // The same thumbprint and process again return the cached grant without prompting, so
            // Cancel is never pressed.
            Assert.Same(granted, Ask("A1", 10, "Cancel"));
            // A different process id prompts again, and the broker's second reply carries handle2;
            // that makes three prompts in all.
            Assert.Equal("handle2", Ask("A1", 11, "OK").InSessionFasHandle);
            Assert.Equal(3, _prompts);
            Assert.True(broker.Wait(5000));
        }

        [Fact]
        public void PerSessionConsentCoversOtherProcessesUntilItExpires()
        {
            Fixture.SetPolicy("ConsentScope", "PerSession");
            Fixture.SetPolicy("ConsentTimeout", "-1");
            Fixture.SetPolicy("Address1", "fas1.test", Obrotro.Authentication.UserCredentialServices.Configuration.RegistryKeyAddresses);
            var broker = Fixture.ServeBroker(3, "fas1.test");

            var granted = Ask("B1", 20, "OK");
            // Under PerSession the grant made for process 20 covers process 21 without a prompt.
            Assert.Same(granted, Ask("B1", 21, "Cancel"));
            Assert.Equal(1, _prompts);

            // A timeout of 0 lets consent lapse at once. Each B2 call therefore prompts and asks
            // the broker: prompts 2 and 3, handle2 then handle3.
            Fixture.SetPolicy("ConsentTimeout", "0");
            Ask("B2", 20, "OK");
            Assert.Equal("handle3", Ask("B2", 20, "OK").InSessionFasHandle);
            Assert.Equal(3, _prompts);
            Assert.True(broker.Wait(5000));
        }

        [Fact]
        public void NoConsentRequiredAsksTheBrokerWithoutPrompting()
        {
            Fixture.SetPolicy("ConsentScope", "NoConsentRequired");
            Fixture.SetPolicy("ConsentTimeout", "-1");
            Fixture.SetPolicy("Address1", "fas1.test", Obrotro.Authentication.UserCredentialServices.Configuration.RegistryKeyAddresses);
            // The broker answers with other.test, not the configured fas1.test. The result is null
            // and no prompt appears, but one request is still made.
            var broker = Fixture.ServeBroker(1, "other.test");

            Assert.Null(Ask("C1", 30, "Cancel"));
            Assert.Equal(0, _prompts);
            Assert.True(broker.Wait(5000));
        }
    }
}
