/*
 * Drives the kiosk unlock and lock forms as a user would: find the form's single password box or
 * button, type and click, and check the DialogResult the form sets. Unlock must stay open and log
 * a refusal for a wrong password, answer Yes for the configured one, and refuse when no password
 * is set or unlock is disabled.
 */
using System.Linq;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Vuem.Agent.Kiosk.Controller;
using DevExpress.XtraEditors;
using Xunit;

namespace Tests.Kiosk102
{
    public class KioskScreensTests
    {
        private readonly KioskModeTests.ListLogger _logger = new KioskModeTests.ListLogger();
        private readonly AgentSettings _settings;

        public KioskScreensTests()
        {
            _settings = new AgentSettings(_logger);
        }

        /// <summary>
        /// Single throws unless exactly one direct child has type T, so a second top-level button
        /// or text box would break these lookups.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control => parent.Controls.OfType<T>().Single();

        [Fact]
        public void Unlock_screen_answers_Yes_only_for_the_configured_password()
        {
            _settings.Kiosk.General.UnlockPassword = "s3cret";
            using (var form = new FrmKioskUnlock(_logger, _settings))
            {
                var password = Find<TextEdit>(form);
                // The clicks run from Shown because ShowDialog blocks until the form closes.
                form.Shown += (s, e) =>
                {
                    password.Text = "wrong";
                    Find<SimpleButton>(form).PerformClick();
                    // A refusal leaves DialogResult at None, so the dialog stays open for the
                    // second try.
                    Assert.Equal(DialogResult.None, form.DialogResult);
                    password.Text = "s3cret";
                    Find<SimpleButton>(form).PerformClick();
                };
                Assert.Equal(DialogResult.Yes, form.ShowDialog());
                Assert.Contains("Kiosk unlock refused.", _logger.Lines);
            }
        }

        [Fact]
        public void Unlock_screen_refuses_when_unlock_is_disabled_or_no_password_is_set()
        {
            using (var form = new FrmKioskUnlock(_logger, _settings))
            {
                // The form is never shown here, and no password has been assigned to these
                // settings, so the click must not set a result.
                Find<SimpleButton>(form).PerformClick();
                Assert.Equal(DialogResult.None, form.DialogResult);
            }

            _settings.Kiosk.General.UnlockPassword = "s3cret";
            _settings.Kiosk.Administration.DisableUnlock = true;
            using (var form = new FrmKioskUnlock(_logger, _settings))
            {
                // With DisableUnlock set, the button is disabled even though a password exists.
                Assert.False(Find<SimpleButton>(form).Enabled);
            }
        }

        [Fact]
        public void Lock_screen_answers_Yes_from_its_button()
        {
            using (var form = new FrmKioskLock(_settings))
            {
                form.Shown += (s, e) => Find<SimpleButton>(form).PerformClick();
                Assert.Equal(DialogResult.Yes, form.ShowDialog());
            }
        }
    }
}
