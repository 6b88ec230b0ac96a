/*
 * Drives MainForm through its ribbon buttons and records the captions of the message boxes it
 * opens. Each test writes an executable shell script at the installer path beside the form's
 * assembly. The script saves its arguments to a .args file and exits with a chosen code, so tests
 * can check both the arguments passed and how each exit code is reported. Click answers every
 * dialog from a timer, because the form's message boxes are modal and would otherwise block the
 * button click. Dispose deletes both files so the next test starts without them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests.AppControlHelper026
{
    // The hidden strings come back as their numbers, so the installer's file name and the
    // message-box captions are those numbers.
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// The installer path is the form assembly's folder joined with the fixed file name the
        /// form launches.
        /// </summary>
        private readonly string _installer = Path.Combine(
            Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath), "2086344535");

        public void Dispose()
        {
            // File.Delete does nothing when the file is absent, so tests that never wrote the
            // script still clean up.
            File.Delete(_installer);
            File.Delete(_installer + ".args");
        }

        // Clicks a ribbon button of a shown MainForm, answers each message box (Yes or No to the
        // question, OK to the rest) and returns the boxes' captions in order.
        private static List<string> Click(int button, string answer)
        {
            var captions = new List<string>();
            // A Windows Forms Timer ticks through the UI message loop, which keeps running inside
            // a modal box. That is how the handler can close each box while PerformClick is still
            // blocked.
            using (var form = new MainForm())
            using (var timer = new Timer { Interval = 100 })
            {
                form.Show();
                // Single fails if the form has no ribbon or more than one.
                var ribbon = form.Controls.OfType<DevExpress.XtraBars.Ribbon.RibbonControl>().Single();
                // Buttons sit two control levels below each group of the first ribbon page. The
                // indexes 1 and 2 used by the tests pick from this flattened list in that order.
                var buttons = ribbon.Pages[0].Groups.SelectMany(g => g.Controls.Cast<Control>())
                    .SelectMany(p => p.Controls.Cast<Control>()).OfType<Button>().ToList();
                timer.Tick += (s, e) =>
                {
                    // Every open form other than the main one is treated as a message box. The
                    // list is copied first because clicking closes the box and changes OpenForms.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        captions.Add(box.Text);
                        // First throws if a box has neither the wanted answer nor OK, which fails
                        // the test.
                        box.Controls.OfType<Button>().First(b => b.Text == answer || b.Text == "OK").PerformClick();
                    }
                };
                timer.Start();
                // Returns only after the timer has answered every box this click opened.
                buttons[button].PerformClick();
            }
            // Captions come back in the order the boxes appeared.
            return captions;
        }

        private void WriteInstaller(int exitCode)
        {
            // $0 is the script's own path, so the arguments land in that path plus .args. The
            // script then exits with exitCode, for example exit 3 in the unknown-code row.
            File.WriteAllText(_installer, "#!/bin/sh\necho \"$@\" > \"$0.args\"\nexit " + exitCode + "\n");
            // The script needs its execute bit before the form can launch it.
            Process.Start("chmod", "+x " + _installer).WaitForExit();
        }

        [Theory]
        [InlineData(0, new[] { "2086345872", "2086343277", "2086343447" })] // completed, then the update command fails
        [InlineData(1, new[] { "2086345872", "2086343544", "2086343447" })] // failed, then the update command fails
        [InlineData(3, new[] { "2086345872", "2086345809" })]               // unknown code: general failure, no update
        public void Install_RunsBundledInstallerWithInstallArgument_AndReportsItsExitCode(int exitCode, string[] expected)
        {
            WriteInstaller(exitCode);

            // Button index 1 is install. Exit codes 0 and 1 each give a different second caption
            // followed by the same update-failure box, while 3 goes straight to the
            // general-failure box.
            Assert.Equal(expected, Click(1, "Yes"));
            string args = File.ReadAllText(_installer + ".args");
            // Both expected strings must be among the script's arguments; their order is not
            // checked.
            Assert.Contains("2086344507", args);
            Assert.Contains("2086344196", args);
        }

        [Fact]
        public void Install_AnsweredNo_DoesNotStartInstaller()
        {
            WriteInstaller(0);

            // Answering No leaves only the question's caption, and the missing .args file below
            // shows the script never ran.
            Assert.Equal(new[] { "2086345872" }, Click(1, "No"));
            Assert.False(File.Exists(_installer + ".args"));
        }

        [Fact]
        public void Uninstall_WithNoInstalledKeys_SaysNothingToDoAndDoesNotStartInstaller()
        {
            WriteInstaller(0);

            // Button index 2 is uninstall. With nothing installed it shows its question and then
            // one more box, and never launches the script.
            Assert.Equal(new[] { "2086346732", "2086342927" }, Click(2, "Yes"));
            Assert.False(File.Exists(_installer + ".args"));
        }

        [Fact]
        public void Install_WithoutInstaller_ShowsGeneralFailure()
        {
            // No script is written here, so starting the installer fails. The general-failure
            // caption follows the question, the same sequence as the exit-code-3 row.
            Assert.Equal(new[] { "2086345872", "2086345809" }, Click(1, "Yes"));
        }
    }
}
