/*
 * Shows a connection code in a fixed, topmost dialog and lets the user either copy it to the
 * clipboard or dismiss it. SetConnectionCode stores the code for both the label and the later
 * copy, so call it before the dialog is used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Threading;
using GfxStatusIndicator.CdfModules;

namespace GfxStatusIndicator
{
    public partial class ConnectionCodeDialogWindow : System.Windows.Forms.Form
    {
        private Thread t;
        private string connectionCode = null;
        private void CopyToClipboard()
        {
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(connectionCode);
            }
            catch(Exception e)
            {
                GfxStatusIndicatorTracer.Cdf.TraceErr("CopyToClipboard::Setting text to cliboard Exception - {0}", e.Message);
            }
        }
        public ConnectionCodeDialogWindow()
        {
            InitializeComponent();
        }

        ~ConnectionCodeDialogWindow()
        {
            this.Dispose();
        }

        public void SetConnectionCode(string code)
        {
            label1.Text = code;
            connectionCode = code;
        }

        private void copyclipboardClick(object sender, System.EventArgs e)
        {
            t = new Thread(CopyToClipboard);
            // Clipboard calls need a single-threaded apartment, so the copy runs on its own STA
            // thread whatever the caller's apartment is.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // The dialog closes without waiting for the copy thread, which reads only the stored
            // code.
            this.Close();
        }

        private void okbuttonClick(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
