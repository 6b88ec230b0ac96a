/*
 * Asks whether a named user may view the screen. Either button records the answer in the
 * screen-share data, writes it to shared memory, signals the monitor event and closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    public partial class ScreenShareConnectDialog : Form
    {
        private string _userName;
        private GfxStatusIndicatorForm.ScreenShareData _ssData;
        private ScreenSharedMemory _ssSharedMemory;

        public ScreenShareConnectDialog(ref GfxStatusIndicatorForm.ScreenShareData ssData, ref ScreenSharedMemory ssSharedMemory)
        {
            InitializeComponent();
            _ssData = ssData;
            _ssSharedMemory = ssSharedMemory;
        }

        public void SetUserName(string userName)
        {
            // Puts the name in front of the resource message, so a second call would add a second
            // name.
            label1.Text = userName + " " + label1.Text;
            _userName = userName;
        }

        private void accept_Click(object sender, EventArgs e)
        {
            userAccess(true);
            Close();
        }

        private void deny_Click(object sender, EventArgs e)
        {
            userAccess(false);
            Close();
        }

        private void userAccess(bool allow)
        {
            // The answer travels in Connect, tagged with AddUser so whoever reads the memory after
            // the event knows which request it answers.
            _ssData.Connect = allow;
            _ssData.screenConfig = GfxStatusIndicatorForm.ScreenShareConfig.AddUser;
            _ssSharedMemory.WriteToSharedMemory(ref _ssData);
            // The event is signaled only after the write returns, so a reader woken by it sees the
            // new data.
            Helper.SignalEvent setEvent = new Helper.SignalEvent(GfxStatusIndicatorForm.monitorSharedMemory);
            setEvent = null;
        }
    }
}
