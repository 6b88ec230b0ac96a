using System;
using System.Windows.Forms;

namespace GfxStatusIndicator
{
    /// <summary>
    /// Small box placed on one display of the drawing board to choose that display's DPI. DpiSet is
    /// raised each time the user changes the value; DPI holds the value chosen.
    /// </summary>
    public class DpiSettingsDialog : UserControl
    {
        private NumericUpDown dpiBox;

        public event EventHandler DpiSet;

        public float DPI { get; private set; }

        public DpiSettingsDialog(float dpi)
        {
            DPI = dpi;
            dpiBox = new NumericUpDown();
            dpiBox.Minimum = 48;
            dpiBox.Maximum = 480;
            dpiBox.Width = 60;
            dpiBox.Value = Math.Max(dpiBox.Minimum, Math.Min(dpiBox.Maximum, (decimal)dpi));
            dpiBox.ValueChanged += DpiBoxValueChanged;
            Controls.Add(dpiBox);
            Size = dpiBox.Size;
        }

        private void DpiBoxValueChanged(object sender, EventArgs e)
        {
            DPI = (float)dpiBox.Value;
            DpiSet?.Invoke(this, EventArgs.Empty);
        }
    }
}
