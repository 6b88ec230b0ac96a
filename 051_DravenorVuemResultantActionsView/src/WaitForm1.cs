using System.Drawing;
using System.Windows.Forms;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    /// <summary>
    /// Wait form that splashScreenManager1 shows while the results are built.
    /// </summary>
    public class WaitForm1 : Form
    {
        public WaitForm1()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(246, 73);
            Text = "Please Wait";
            Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = "Loading ..." });
        }
    }
}
