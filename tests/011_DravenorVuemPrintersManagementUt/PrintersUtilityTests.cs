/*
 * Opens the printer management form, pumps its message queue so its startup work runs, and checks
 * that the form is visible and that its init log file was written.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests.PrintersUtility011
{
    public class PrintersUtilityTests
    {
        [Fact]
        public void ScreenOpensAndStartsTheAgentSequenceInItsInitLog()
        {
            var log = Path.GetFullPath("PrinterManager.Init.txt");
            File.Delete(log);

            using (var form = new Dravenor.Vuem.PrintersManagementUtility.ManagePrintersFrm())
            {
                form.Show();
                for (var i = 0; i < 50; i++) Application.DoEvents();

                Assert.True(form.Visible);
            }

            Assert.True(File.Exists(log));
        }
    }
}
