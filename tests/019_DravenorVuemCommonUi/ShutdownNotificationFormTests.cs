/*
 * Tests ShutdownNotificationForm, built with a logger that discards every call and settings made
 * from that logger. One test sets the private _closeTime into the past, so the countdown ends on
 * the next tick and the form closes with Yes. The other shows that Close is refused while the form
 * is up, and that the form's only button, which carries an image, ends the dialog with Cancel.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dravenor.Agents.Configuration;
using Dravenor.Utilities.Common;
using Dravenor.Vuem.Common.Ui;
using Xunit;

namespace Tests.CommonUi019
{
    public class ShutdownNotificationFormTests
    {
        private sealed class NullLogger : ILogger
        {
            public void AddException(string codePath, string message) { }
            public void AddEvent(string codePath, string message) { }
            public void AddWarning(string codePath, string message) { }
            public void InitLog() { }
        }

        private static ShutdownNotificationForm NewForm()
        {
            var logger = new NullLogger();
            return new ShutdownNotificationForm(logger, new AgentSettings(logger));
        }

        [Fact]
        public void Countdown_end_closes_the_form_with_Yes()
        {
            using (var form = NewForm())
            {
                // The countdown is 30 s; move its end into the past so the next timer tick ends it.
                typeof(ShutdownNotificationForm).GetField("_closeTime", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(form, DateTime.Now.AddSeconds(-1));
                Assert.Equal(DialogResult.Yes, form.ShowDialog());
            }
        }

        [Fact]
        public void Closing_is_refused_until_Cancel_is_pressed_which_returns_Cancel()
        {
            using (var form = NewForm())
            {
                // Single also asserts that the form, searched through nested containers, holds
                // exactly one button.
                var cancel = DialogDriver.All<Button>(form).Single();
                Assert.NotNull(cancel.Image);
                var stillOpenAfterClose = false;
                form.Shown += (s, e) =>
                {
                    form.Close();
                    // This is read right after Close while still inside Shown, so true means the
                    // close request was refused.
                    stillOpenAfterClose = form.Visible;
                    cancel.PerformClick();
                };
                Assert.Equal(DialogResult.Cancel, form.ShowDialog());
                Assert.True(stillOpenAfterClose);
            }
        }
    }
}
