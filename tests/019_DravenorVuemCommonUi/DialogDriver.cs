/*
 * Polls every 50 ms on a WinForms timer for the last opened form that is both modal and visible,
 * then passes it to a callback. The timer ticks on the UI thread, so the callback runs inside that
 * dialog's message loop. The file also finds controls of one type through nested containers and
 * clicks the button that carries a given DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests.CommonUi019
{
    /// <summary>Acts on the modal dialog that a call opens, from that dialog's own message loop.</summary>
    internal static class DialogDriver
    {
        public static void OnNextDialog(Action<Form> act)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null) return;
                // Disposing the timer before acting stops further ticks, so a dialog the callback
                // opens is not also handed to it.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        public static IEnumerable<T> All<T>(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

        public static void Press(Form form, DialogResult result) =>
            All<Button>(form).First(b => b.DialogResult == result).PerformClick();
    }
}
