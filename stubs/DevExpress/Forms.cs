// Stand-in for the commercial WinForms control suite's forms, message box and wait-form manager
// (DevExpress.XtraEditors.XtraForm, XtraMessageBox, DevExpress.XtraBars.Ribbon.RibbonForm,
// DevExpress.XtraSplashScreen), which is not served on NuGet. Written from the callers in this
// repository: plain Forms and MessageBox underneath.
using System;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        public bool AllowMdiBar { get; set; }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);

        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) =>
            MessageBox.Show(text, caption, buttons);

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            MessageBox.Show(text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            MessageBox.Show(owner, text, caption, buttons, icon);
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    /// <summary>A form that hosts a ribbon at its top and a status bar at its bottom.</summary>
    public class RibbonForm : DevExpress.XtraEditors.XtraForm
    {
        public RibbonControl Ribbon { get; set; }

        public RibbonStatusBar StatusBar { get; set; }

        public DefaultBoolean AllowFormGlass { get; set; }
    }
}

namespace DevExpress.XtraSplashScreen
{
    /// <summary>Shows a wait form of the given type over its parent form while work runs.</summary>
    public class SplashScreenManager : System.ComponentModel.Component
    {
        private readonly Form _parentForm;
        private readonly Type _waitFormType;
        private Form _waitForm;

        public SplashScreenManager(Form parentForm, Type waitFormType, bool useFadeIn, bool useFadeOut)
        {
            _parentForm = parentForm;
            _waitFormType = waitFormType;
        }

        public bool IsSplashFormVisible => _waitForm != null && _waitForm.Visible;

        public void ShowWaitForm()
        {
            if (IsSplashFormVisible || _waitFormType == null || !typeof(Form).IsAssignableFrom(_waitFormType)) return;
            _waitForm = (Form)Activator.CreateInstance(_waitFormType);
            _waitForm.StartPosition = FormStartPosition.CenterParent;
            _waitForm.Show(_parentForm);
        }

        public void CloseWaitForm()
        {
            _waitForm?.Close();
            _waitForm = null;
        }
    }
}
