/*
 * Asks whether a named viewer may access devices. Either button stores the choice in that viewer's
 * entry, writes the whole data to shared memory tagged DeviceAccess, signals the monitor event and
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    public partial class ScreenShareDeviceAccessDialog : Form
    {
        private string _userName;
        private GfxStatusIndicatorForm.ScreenShareData _ssData;
        private Dictionary<string, bool> _ssUsersList;
        private ScreenSharedMemory _ssSharedMemory;

        public ScreenShareDeviceAccessDialog(ref GfxStatusIndicatorForm.ScreenShareData ssData, ref Dictionary<string, bool> ssUsersList, ref ScreenSharedMemory ssSharedMemory)
        {
            InitializeComponent();
            _ssData = ssData;
            _ssUsersList = ssUsersList;
            _ssSharedMemory = ssSharedMemory;
        }

        /// <summary>
        /// The name set here is also the key deviceAccess looks for in viewerInfo.
        /// </summary>
        public void SetUserName(string userName)
        {
            label1.Text = userName + " " + label1.Text;
            _userName = userName;
        }

        private void accept_Click(object sender, EventArgs e)
        {
            deviceAccess(true);
        }

        private void deny_Click(object sender, EventArgs e)
        {
            deviceAccess(false);
        }

        private void deviceAccess(bool allow)
        {
            // Only the first entry whose UserName equals the dialog's name is changed. If none
            // matches, no entry changes, but the data is still written and the event still
            // signaled.
            for (int index = 0; index < _ssData.viewerInfo.Length; index++ )
            {
                if(_ssData.viewerInfo[index].UserName.Equals(_userName))
                {
                    _ssData.viewerInfo[index].DeviceAccess = allow;
                    break;
                }
            }

            _ssData.screenConfig = GfxStatusIndicatorForm.ScreenShareConfig.DeviceAccess;
            _ssSharedMemory.WriteToSharedMemory(ref _ssData);
            Helper.SignalEvent setEvent = new Helper.SignalEvent(GfxStatusIndicatorForm.monitorSharedMemory);
            setEvent = null;
            // This dialog closes here, inside the shared handler, and not in each button handler.
            Close();
        }
    }
}
