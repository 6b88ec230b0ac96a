/*
 * Opens the applications management form and pumps its message queue so its start-up work runs. It
 * then checks that the form is visible and that it wrote AppManager.Init.txt.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests.ApplicationsUtility046
{
    public class ApplicationsUtilityTests
    {
        [Fact]
        public void ScreenOpensAndStartsTheAgentSequenceInItsInitLog()
        {
            var log = Path.GetFullPath("AppManager.Init.txt");
            // The log is deleted first, so the final existence check proves this run created it.
            File.Delete(log);

            using (var form = new Applications_Management_Utility.ManageApplicationsFrm())
            {
                form.Show();
                for (var i = 0; i < 50; i++) Application.DoEvents();

                Assert.True(form.Visible);
            }

            Assert.True(File.Exists(log));
        }
    }
}
