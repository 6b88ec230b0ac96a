/*
 * Provides the WinForms dialog that shows and edits proxy settings through a ProxySettingsModel.
 * At construction the model pushes the stored policy into the controls through the public Set
 * methods, and each of these marshals to the UI thread when needed. After that, control events
 * write every edit back into the model: checkboxes on CheckedChanged, address and list boxes on
 * Leave, and user name and password on TextChanged. The handlers also chain Enabled states, so
 * proxy and script inputs are live only when their mode can apply. OK asks the model to test and
 * save, and the form stays open if that fails.
 */
namespace Obrotro.ShareFile.Sync.ProxyConfig
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ProxySettings : Form
    {
        /// <summary>
        /// This is the DPI at which the designer layout needs no font correction; fonts are
        /// replaced only when the screen reports more than this.
        /// </summary>
        private const float DefaultDpi = 96f;

        /// <summary>
        /// The model is created after InitializeComponent and holds the configuration being edited;
        /// every event handler below writes into it.
        /// </summary>
        private ProxySettingsModel _model;

        private delegate void VoidWithNoParamDelegate();

        private delegate void VoidWithBooleanDelegate(bool b);

        private delegate void VoidWithStringDelegate(string s);

        private delegate bool BoolWithStringDelegate(string s);

        public ProxySettings()
        {
            InitializeComponent();
            // CreateGraphics needs the window handle, so it must run after InitializeComponent has
            // built the controls.
            using (var g = CreateGraphics())
            {
                var curDpiY = g.DpiY;

                if (curDpiY > DefaultDpi)
                {
                    // The fixed pixel sizes shrink as DPI rises. At 120 DPI, labels get 1920/120 =
                    // 16 px and the panel and buttons get 1536/120 = 12.8 px. At 144 DPI they get
                    // about 13.3 px and 10.7 px.
                    var controlFontSize = 1920f / curDpiY;
                    var textBoxFontSize = 1536f / curDpiY;

                    btOk.Font = new Font("Segoe UI", textBoxFontSize, GraphicsUnit.Pixel);
                    btCancel.Font = new Font("Segoe UI", textBoxFontSize, GraphicsUnit.Pixel);
                    label1.Font = new Font("Segoe UI", controlFontSize, GraphicsUnit.Pixel);
                    label2.Font = new Font("Segoe UI", controlFontSize, GraphicsUnit.Pixel);
                    label4.Font = new Font("Segoe UI", controlFontSize, GraphicsUnit.Pixel);
                    Settings.Font = new Font("Segoe UI", textBoxFontSize, GraphicsUnit.Pixel);

                    tbScriptLocation.BringToFront();
                    tbUser.BringToFront();
                }
            }
            // _model must be assigned before SetProxySettingsFields runs. Filling the controls
            // raises their CheckedChanged and TextChanged handlers, and these call into _model.
            _model = new ProxySettingsModel(this);
            _model.SetProxySettingsFields();
        }

        private void cbUseProxyServer_CheckedChanged(object sender, EventArgs e)
        {
            // The address and bypass inputs are only meaningful for a manual proxy. They stay
            // disabled whenever auto-detect or a script is chosen, even if the proxy box is
            // ticked.
            EnableProxyControls(cbUseProxyServer.Checked && !cbAutoDetect.Checked && !cbConfigScript.Checked);
            _model.SetUseProxyServer(cbUseProxyServer.Checked);
        }

        private void EnableProxyControls(bool enable)
        {
            lblBypassList.Enabled = enable;
            lblProxyAddress.Enabled = enable;
            cbBypassLocal.Enabled = enable;
            tbBypassList.Enabled = enable;
            tbProxyAddress.Enabled = enable;
        }

        private void cbConfigScript_CheckedChanged(object sender, EventArgs e)
        {
            EnableScriptControls(cbConfigScript.Checked);
            _model.SetUseAutoConfigScript(cbConfigScript.Checked);
            // Turning the script on disables the manual proxy checkbox. Its EnabledChanged handler
            // then disables the address and bypass inputs as well.
            cbUseProxyServer.Enabled = !cbAutoDetect.Checked && !cbConfigScript.Checked;
        }

        private void EnableScriptControls(bool enable)
        {
            lblScriptLocation.Enabled = enable;
            tbScriptLocation.Enabled = enable;
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Enter runs OK while focus is still in the address box, before its Leave handler
            // has stored the typed address.
            if (tbProxyAddress.Focused)
                _model.SetProxyServerAddress(tbProxyAddress.Text);
            // When the test fails and the user answers No, or the save throws, the model returns
            // false and the dialog stays open for correction.
            if (!_model.SaveNewConfiguration())
            {
                return;
            }

            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        public void SetAutoDetect(bool autoDetect)
        {
            // Each public setter follows the same pattern: a call from a non-UI thread is re-sent
            // synchronously through Invoke and returns, and the UI-thread call then sets the
            // control.
            if (InvokeRequired)
            {
                VoidWithBooleanDelegate d = SetAutoDetect;
                this.Invoke(d, new object[] { autoDetect });
                return;
            }

            cbAutoDetect.Checked = autoDetect;
        }

        public void SetUseAutoConfigScript(bool autoConfig)
        {
            if (InvokeRequired)
            {
                VoidWithBooleanDelegate d = SetUseAutoConfigScript;
                this.Invoke(d, new object[] { autoConfig });
                return;
            }

            cbConfigScript.Checked = autoConfig;
        }

        public void SetAutoConfigScriptLocation(string location)
        {
            if (InvokeRequired)
            {
                VoidWithStringDelegate d = SetAutoConfigScriptLocation;
                this.Invoke(d, new object[] { location });
                return;
            }

            tbScriptLocation.Text = location;
        }

        public void SetUseProxyServer(bool useProxy)
        {
            if (InvokeRequired)
            {
                VoidWithBooleanDelegate d = SetUseProxyServer;
                this.Invoke(d, new object[] { useProxy});
                return;
            }

            cbUseProxyServer.Checked = useProxy;
        }

        public void SetProxyServerAddress(string address)
        {
            if (InvokeRequired)
            {
                VoidWithStringDelegate d = SetProxyServerAddress;
                this.Invoke(d, new object[] { address});
                return;
            }

            tbProxyAddress.Text = address;
        }

        public void SetBypassOnLocalAddress(bool bypassOnLocal)
        {
            if (InvokeRequired)
            {
                VoidWithBooleanDelegate d = SetBypassOnLocalAddress;
                this.Invoke(d, new object[] { bypassOnLocal});
                return;
            }

            cbBypassLocal.Checked = bypassOnLocal;
        }

        public void SetBypassAddressList(string list)
        {
            if (InvokeRequired)
            {
                VoidWithStringDelegate d = SetBypassAddressList;
                this.Invoke(d, new object[] { list});
                return;
            }

            tbBypassList.Text = list;
        }

        public void SetUseIESettings(bool useIESettings)
        {
            if (InvokeRequired)
            {
                VoidWithBooleanDelegate d = SetUseIESettings;
                this.Invoke(d, new object[] { useIESettings });
                return;
            }

            cbUseIESettings.Checked = useIESettings;
        }

        public void SetUseCurrentLoggedInUser(bool useCurrentUser)
        {
            if (InvokeRequired)
            {
                VoidWithBooleanDelegate d = SetUseCurrentLoggedInUser;
                this.Invoke(d, new object[] { useCurrentUser });
                return;
            }

            cbUseCurrentUser.Checked = useCurrentUser;
        }

        public void SetUserName(string userName)
        {
            if (InvokeRequired)
            {
                VoidWithStringDelegate d = SetUserName;
                this.Invoke(d, new object[] { userName });
                return;
            }

            tbUser.Text = userName;
        }

        public void SetPassword()
        {
            if (InvokeRequired)
            {
                VoidWithNoParamDelegate d = SetPassword;
                this.Invoke(d);
                return;
            }

            // Only a fixed mask is shown, never the stored password. The TextChanged this raises
            // writes the mask into the model's first configuration, which SetProxySettingsFields
            // then replaces.
            tbPassword.Text = "******************";
        }

        public bool PromptYesNoQuestion(string question)
        {
            if (InvokeRequired)
            {
                BoolWithStringDelegate d = PromptYesNoQuestion;
                return (bool)Invoke(d, new object[] { question });
            }

            // This returns true for Yes, since anything but No counts. The form's title is used as
            // the caption.
            return MessageBox.Show(question, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.No;
        }

        private void tbScriptLocation_Leave(object sender, EventArgs e)
        {
            // Text left in a disabled script box is not stored unless the script option is ticked.
            if (cbConfigScript.Checked)
            {
                _model.SetAutoConfigScriptLocation(tbScriptLocation.Text);
            }
        }

        private void cbAutoDetect_CheckedChanged(object sender, EventArgs e)
        {
            _model.SetAutoDetect(cbAutoDetect.Checked);
            // This recomputes the manual proxy checkbox's enabled state from both auto-detect and
            // script, so unticking one still leaves it disabled while the other is ticked.
            cbUseProxyServer.Enabled = !cbAutoDetect.Checked && !cbConfigScript.Checked;
        }

        private void cbBypassLocal_CheckedChanged(object sender, EventArgs e)
        {
            _model.SetBypassOnLocalAddress(cbBypassLocal.Checked);
        }

        private void tbProxyAddress_Leave(object sender, EventArgs e)
        {
            _model.SetProxyServerAddress(tbProxyAddress.Text);
        }

        private void tbBypassList_Leave(object sender, EventArgs e)
        {
            _model.SetBypassAddressList(tbBypassList.Text);
        }

        private void cbUseIESettings_CheckedChanged(object sender, EventArgs e)
        {
            _model.SetUseIESettings(cbUseIESettings.Checked);
            cbAutoDetect.Enabled = !cbUseIESettings.Checked;
            cbConfigScript.Enabled = !cbUseIESettings.Checked;
            // Using browser settings disables auto-detect, script and manual proxy together. Each
            // control's EnabledChanged handler then cascades the change to its dependent inputs.
            cbUseProxyServer.Enabled = !cbUseIESettings.Checked && !cbAutoDetect.Checked && !cbConfigScript.Checked;
        }

        private void cbConfigScript_EnabledChanged(object sender, EventArgs e)
        {
            // The script location is editable only when the script box is both enabled and ticked.
            // For example, if the box is ticked but disabled by the browser settings option, the
            // location stays disabled.
            EnableScriptControls(cbConfigScript.Enabled && cbConfigScript.Checked);
        }

        private void cbUseProxyServer_EnabledChanged(object sender, EventArgs e)
        {
            // This mirrors the script rule: proxy inputs follow the checkbox only while it is both
            // enabled and ticked.
            EnableProxyControls(cbUseProxyServer.Enabled && cbUseProxyServer.Checked);
        }

        private void tbPassword_Enter(object sender, EventArgs e)
        {
            // Clearing the mask on focus means the user always types a new password, even an empty
            // one. The flag tells SaveNewConfiguration not to restore the stored password.
            tbPassword.Text = string.Empty;
            _model.PasswordChanged = true;
        }

        private void tbUser_TextChanged(object sender, EventArgs e)
        {
            _model.SetUserName(tbUser.Text);
        }

        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            _model.SetPassword(tbPassword.Text);
        }

        private void cbUseCurrentUser_CheckedChanged(object sender, EventArgs e)
        {
            // When the current login is used, the explicit user and password boxes are locked, but
            // their values remain in the model.
            tbUser.Enabled = !cbUseCurrentUser.Checked;
            tbPassword.Enabled = !cbUseCurrentUser.Checked;
            _model.SetUseCurrentUser(cbUseCurrentUser.Checked);
        }
    }
}
