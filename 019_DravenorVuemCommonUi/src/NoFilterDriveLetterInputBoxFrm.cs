/*
 * Shows a grid of radio buttons, one per drive-letter tag, and reports the tag of the checked
 * button. The constructor adds "A" and "D" to the caller's exclusion list and disables every
 * button whose Tag is in that list. It then checks the first button, in control order, whose tag
 * is still available in Dr's candidate list. When the form closes, OnClosing copies the checked
 * button's Tag into _resultingItem, which GetResultItem returns afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Dravenor.Vuem.Common.Ui
{
    /// <summary>
    /// Dialog box for the user to select a drive letter.
    /// </summary>
    public sealed class NoFilterDriveLetterInputBoxFrm : VuemDialogBoxFrm
    {
        #region Fields
        private DevExpress.XtraEditors.PanelControl pnlBtns;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.PanelControl pnlMain;
        private DevExpress.XtraEditors.GroupControl gcOptions;
        /// <summary>
        /// This is the caller's own list, not a copy, so the entries the constructor adds are
        /// visible to the caller.
        /// </summary>
        private readonly List<string> _excludedDrvletters;

        /// <summary>
        /// Stays null until OnClosing finds a checked button, then holds that button's tag string,
        /// such as "U" or "D:".
        /// </summary>
        private string _resultingItem;

        /// <summary>
        /// Carries Tag "T", the same tag as rbT, so excluding "T" disables both buttons.
        /// </summary>
        private System.Windows.Forms.RadioButton rb_s;

        private System.Windows.Forms.RadioButton rb_u;
        private System.Windows.Forms.RadioButton rb_v;
        private System.Windows.Forms.RadioButton rb_w;
        private System.Windows.Forms.RadioButton rb_x;
        private System.Windows.Forms.RadioButton rb_y;
        private System.Windows.Forms.RadioButton rb_z;
        /// <summary>
        /// Its Tag and Text are "D:", not "D", so the automatic "D" exclusion leaves this button
        /// enabled.
        /// </summary>
        private System.Windows.Forms.RadioButton rbA;
        private System.Windows.Forms.RadioButton rbB;
        private System.Windows.Forms.RadioButton rbC;
        private System.Windows.Forms.RadioButton rbD;
        private System.Windows.Forms.RadioButton rbE;
        private System.Windows.Forms.RadioButton rbF;
        private System.Windows.Forms.RadioButton rbG;
        private System.Windows.Forms.RadioButton rbH;
        private System.Windows.Forms.RadioButton rbI;
        private System.Windows.Forms.RadioButton rbJ;
        private System.Windows.Forms.RadioButton rbK;
        private System.Windows.Forms.RadioButton rbL;
        private System.Windows.Forms.RadioButton rbM;
        private System.Windows.Forms.RadioButton rbN;

        private System.Windows.Forms.RadioButton rbO;

        private System.Windows.Forms.RadioButton rbP;

        private System.Windows.Forms.RadioButton rbQ;

        private System.Windows.Forms.RadioButton rbR;
        private System.Windows.Forms.RadioButton rbS;
        private System.Windows.Forms.RadioButton rbT;
        /// <summary>
        /// Has Tag "A", so it is always disabled by the constructor's exclusion and, since Dr has
        /// no "A", it is never preselected.
        /// </summary>
        private RadioButton rbfloppy;
        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="NoFilterDriveLetterInputBoxFrm"/> class.
        /// </summary>
        /// <param name="title">The title to display.</param>
        /// <param name="promptText">The prompt text to display.</param>
        /// <param name="excludedDrvletters">List of drive letters to disable.</param>
        public NoFilterDriveLetterInputBoxFrm(string title, string promptText, List<string> excludedDrvletters)
        {
            // Must run first because it creates gcOptions and its buttons, which the exclusion
            // steps below walk.
            InitializeComponent();
            _excludedDrvletters = excludedDrvletters;

            // Set after InitializeComponent, which would otherwise overwrite the title with the
            // class name.
            Text = title;

            // Both exclusions must happen before DisableExcludedDriveLetters, which reads the list
            // to decide what to disable and what to preselect.
            ExcludeFloppyDriveLetter();
            ExcludeCDDriveLetter();
            DisableExcludedDriveLetters();
        }

        /// <summary>
        /// Adds "A" to the caller's own list when missing, so the caller sees the change and the A
        /// button is disabled. A null list throws here.
        /// </summary>
        private void ExcludeFloppyDriveLetter()
        {
            if (!_excludedDrvletters.Contains("A"))
            {
                _excludedDrvletters.Add("A");
            }
        }

        /// <summary>
        /// Like the floppy step, this adds "D" to the caller's list when missing, so the D-tagged
        /// button is disabled and never preselected.
        /// </summary>
        private void ExcludeCDDriveLetter()
        {
            if (!_excludedDrvletters.Contains("D"))
            {
                _excludedDrvletters.Add("D");
            }
        }

        private void DisableExcludedDriveLetters()
        {
            // Each Tag is matched by exact, case-sensitive string comparison, so an entry such as
            // "t" or "T:" disables nothing.
            foreach (var rb in gcOptions.Controls.OfType<RadioButton>().Where(r => r.Tag != null && _excludedDrvletters.Contains(r.Tag.ToString())))
            {
                rb.Enabled = false;
            }

            var remainingdisks = Dr().Where(s => !_excludedDrvletters.Contains(s)).ToList();
         
            remainingdisks.Sort();

            // The pick follows the Add order of gcOptions.Controls. For example, if the caller
            // passes ["T"], the list becomes T, A, D; rb_s (T) is skipped, rbfloppy (A) is not in
            // Dr, and rb_u (U) gets checked.
            var firstAvailableRadioButton = gcOptions.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Tag == null ? false : remainingdisks.Contains(r.Tag.ToString()));

            // This is null when every candidate tag is excluded; every button is then disabled,
            // nothing is checked, and GetResultItem returns null.
            if (firstAvailableRadioButton != null)
            {
                firstAvailableRadioButton.Checked = true;
            }
          
        }

        /// <summary>
        /// Lists the candidate tags for preselection, and only membership is tested, so the order
        /// has no effect. It holds "D:" but not "A".
        /// </summary>
        private static IEnumerable<string> Dr()
        {
            return new List<string>
            {
                "T",
                "S",
                "R",
                "Q",
                "P",
                "O",
                "N",
                "M",
                "L",
                "K",
                "J",
                "I",
                "H",
                "G",
                "F",
                "E",
                "D",
                "C",
                "B",
                "D:",
                "Z",
                "Y",
                "X",
                "W",
                "V",
                "U"
            };
        }
        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // FirstOrDefault takes the first checked button; if none is checked, _resultingItem
            // keeps its previous value.
            var rb = gcOptions.Controls.OfType<RadioButton>().FirstOrDefault(r => r.Checked);

            if (rb != null)
            {
                // Every button in gcOptions gets a Tag in InitializeComponent, so Tag is set here.
                var selectedText = rb.Tag.ToString();

                _resultingItem = selectedText;
            }
          
            // This runs on every close, whether OK or Cancel, and only after the result is stored,
            // so handlers of the Closing event can already read it.
            base.OnClosing(e);
        }

        /// <summary>
        /// Returns the tag captured at close, such as "U" or "D:", or null if no button was
        /// checked; the value is only filled once the form has closed.
        /// </summary>
        public string GetResultItem()
        {
            return _resultingItem;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlBtns = new DevExpress.XtraEditors.PanelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.pnlMain = new DevExpress.XtraEditors.PanelControl();
            this.gcOptions = new DevExpress.XtraEditors.GroupControl();
            this.rb_s = new System.Windows.Forms.RadioButton();
            this.rbfloppy = new System.Windows.Forms.RadioButton();
            this.rb_u = new System.Windows.Forms.RadioButton();
            this.rb_v = new System.Windows.Forms.RadioButton();
            this.rb_w = new System.Windows.Forms.RadioButton();
            this.rb_x = new System.Windows.Forms.RadioButton();
            this.rb_y = new System.Windows.Forms.RadioButton();
            this.rb_z = new System.Windows.Forms.RadioButton();
            this.rbA = new System.Windows.Forms.RadioButton();
            this.rbB = new System.Windows.Forms.RadioButton();
            this.rbC = new System.Windows.Forms.RadioButton();
            this.rbD = new System.Windows.Forms.RadioButton();
            this.rbE = new System.Windows.Forms.RadioButton();
            this.rbF = new System.Windows.Forms.RadioButton();
            this.rbG = new System.Windows.Forms.RadioButton();
            this.rbH = new System.Windows.Forms.RadioButton();
            this.rbI = new System.Windows.Forms.RadioButton();
            this.rbJ = new System.Windows.Forms.RadioButton();
            this.rbK = new System.Windows.Forms.RadioButton();
            this.rbL = new System.Windows.Forms.RadioButton();
            this.rbM = new System.Windows.Forms.RadioButton();
            this.rbN = new System.Windows.Forms.RadioButton();
            this.rbO = new System.Windows.Forms.RadioButton();

            this.rbP = new System.Windows.Forms.RadioButton();
            this.rbQ = new System.Windows.Forms.RadioButton();
            this.rbR = new System.Windows.Forms.RadioButton();
            this.rbS = new System.Windows.Forms.RadioButton();
            this.rbT = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.pnlBtns)).BeginInit();
            this.pnlBtns.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlMain)).BeginInit();
            this.pnlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcOptions)).BeginInit();
            this.gcOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBtns
            // 
            this.pnlBtns.Controls.Add(this.groupControl1);
            this.pnlBtns.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBtns.Location = new System.Drawing.Point(0, 155);
            this.pnlBtns.Name = "pnlBtns";
            this.pnlBtns.Size = new System.Drawing.Size(410, 60);
            this.pnlBtns.TabIndex = 2;
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add(this.btnCancel);
            this.groupControl1.Controls.Add(this.btnOk);
            this.groupControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControl1.Location = new System.Drawing.Point(2, 2);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(406, 56);
            this.groupControl1.TabIndex = 0;
            this.groupControl1.Text = "groupControl1";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 26);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(217, 26);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Ok";
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.gcOptions);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlMain.Location = new System.Drawing.Point(0, 0);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(410, 155);
            this.pnlMain.TabIndex = 1;
            // 
            // gcOptions
            // 
            this.gcOptions.Controls.Add(this.rb_s);
            this.gcOptions.Controls.Add(this.rbfloppy);
            this.gcOptions.Controls.Add(this.rb_u);
            this.gcOptions.Controls.Add(this.rb_v);
            this.gcOptions.Controls.Add(this.rb_w);
            this.gcOptions.Controls.Add(this.rb_x);
            this.gcOptions.Controls.Add(this.rb_y);
            this.gcOptions.Controls.Add(this.rb_z);
            this.gcOptions.Controls.Add(this.rbA);
            this.gcOptions.Controls.Add(this.rbB);
            this.gcOptions.Controls.Add(this.rbC);
            this.gcOptions.Controls.Add(this.rbD);
            this.gcOptions.Controls.Add(this.rbE);
            this.gcOptions.Controls.Add(this.rbF);
            this.gcOptions.Controls.Add(this.rbG);
            this.gcOptions.Controls.Add(this.rbH);
            this.gcOptions.Controls.Add(this.rbI);
            this.gcOptions.Controls.Add(this.rbJ);
            this.gcOptions.Controls.Add(this.rbK);
            this.gcOptions.Controls.Add(this.rbL);
            this.gcOptions.Controls.Add(this.rbM);
            this.gcOptions.Controls.Add(this.rbN);
            this.gcOptions.Controls.Add(this.rbO);
            this.gcOptions.Controls.Add(this.rbP);
            this.gcOptions.Controls.Add(this.rbQ);
            this.gcOptions.Controls.Add(this.rbR);
            this.gcOptions.Controls.Add(this.rbS);
            this.gcOptions.Controls.Add(this.rbT);
            this.gcOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcOptions.Location = new System.Drawing.Point(2, 2);
            this.gcOptions.Name = "gcOptions";
            this.gcOptions.Size = new System.Drawing.Size(406, 151);
            this.gcOptions.TabIndex = 0;
            this.gcOptions.Text = "Select drive letter to use:";
            // 
            // rb_s
            // 
            this.rb_s.AutoSize = true;
            this.rb_s.Location = new System.Drawing.Point(27, 125);
            this.rb_s.Name = "rb_s";
            this.rb_s.Size = new System.Drawing.Size(111, 17);
            this.rb_s.TabIndex = 27;
            this.rb_s.TabStop = true;
            this.rb_s.Tag = "T";
            this.rb_s.Text = "10 GPO Drive (T:)";
            this.rb_s.UseVisualStyleBackColor = true;
            // 
            // rbfloppy
            // 
            this.rbfloppy.AutoSize = true;
            this.rbfloppy.Location = new System.Drawing.Point(347, 95);
            this.rbfloppy.Name = "rbfloppy";
            this.rbfloppy.Size = new System.Drawing.Size(33, 17);
            this.rbfloppy.TabIndex = 26;
            this.rbfloppy.TabStop = true;
            this.rbfloppy.Tag = "A";
            this.rbfloppy.Text = "A";
            this.rbfloppy.UseVisualStyleBackColor = true;
            // 
            // rb_u
            // 
            this.rb_u.AutoSize = true;
            this.rb_u.Location = new System.Drawing.Point(307, 95);
            this.rb_u.Name = "rb_u";
            this.rb_u.Size = new System.Drawing.Size(31, 17);
            this.rb_u.TabIndex = 25;
            this.rb_u.TabStop = true;
            this.rb_u.Tag = "U";
            this.rb_u.Text = "U";
            this.rb_u.UseVisualStyleBackColor = true;
            // 
            // rb_v
            // 
            this.rb_v.AutoSize = true;
            this.rb_v.Location = new System.Drawing.Point(267, 95);
            this.rb_v.Name = "rb_v";
            this.rb_v.Size = new System.Drawing.Size(31, 17);
            this.rb_v.TabIndex = 24;
            this.rb_v.TabStop = true;
            this.rb_v.Tag = "V";
            this.rb_v.Text = "V";
            this.rb_v.UseVisualStyleBackColor = true;
            // 
            // rb_w
            // 
            this.rb_w.AutoSize = true;
            this.rb_w.Location = new System.Drawing.Point(227, 95);
            this.rb_w.Name = "rb_w";
            this.rb_w.Size = new System.Drawing.Size(31, 17);
            this.rb_w.TabIndex = 23;
            this.rb_w.TabStop = true;
            this.rb_w.Tag = "W";
            this.rb_w.Text = "W";
            this.rb_w.UseVisualStyleBackColor = true;
            // 
            // rb_x
            // 
            this.rb_x.AutoSize = true;
            this.rb_x.Location = new System.Drawing.Point(187, 95);
            this.rb_x.Name = "rb_x";
            this.rb_x.Size = new System.Drawing.Size(35, 17);
            this.rb_x.TabIndex = 22;
            this.rb_x.TabStop = true;
            this.rb_x.Tag = "X";
            this.rb_x.Text = "X";
            this.rb_x.UseVisualStyleBackColor = true;
            // 
            // rb_y
            // 
            this.rb_y.AutoSize = true;
            this.rb_y.Location = new System.Drawing.Point(147, 95);
            this.rb_y.Name = "rb_y";
            this.rb_y.Size = new System.Drawing.Size(31, 17);
            this.rb_y.TabIndex = 21;
            this.rb_y.TabStop = true;
            this.rb_y.Tag = "Y";
            this.rb_y.Text = "Y";
            this.rb_y.UseVisualStyleBackColor = true;
            // 
            // rb_z
            // 
            this.rb_z.AutoSize = true;
            this.rb_z.Location = new System.Drawing.Point(107, 95);
            this.rb_z.Name = "rb_z";
            this.rb_z.Size = new System.Drawing.Size(32, 17);
            this.rb_z.TabIndex = 20;
            this.rb_z.TabStop = true;
            this.rb_z.Tag = "Z";
            this.rb_z.Text = "Z";
            this.rb_z.UseVisualStyleBackColor = true;
            // 
            // rbA
            // 
            this.rbA.AutoSize = true;
            this.rbA.Location = new System.Drawing.Point(67, 95);
            this.rbA.Name = "rbA";
            this.rbA.Size = new System.Drawing.Size(31, 17);
            this.rbA.TabIndex = 19;
            this.rbA.TabStop = true;
            this.rbA.Tag = "D:";
            this.rbA.Text = "D:";
            this.rbA.UseVisualStyleBackColor = true;
            // 
            // rbB
            // 
            this.rbB.AutoSize = true;
            this.rbB.Location = new System.Drawing.Point(27, 95);
            this.rbB.Name = "rbB";
            this.rbB.Size = new System.Drawing.Size(31, 17);
            this.rbB.TabIndex = 18;
            this.rbB.TabStop = true;
            this.rbB.Tag = "B";
            this.rbB.Text = "B";
            this.rbB.UseVisualStyleBackColor = true;
            // 
            // rbC
            // 
            this.rbC.AutoSize = true;
            this.rbC.Location = new System.Drawing.Point(347, 65);
            this.rbC.Name = "rbC";
            this.rbC.Size = new System.Drawing.Size(32, 17);
            this.rbC.TabIndex = 17;
            this.rbC.TabStop = true;
            this.rbC.Tag = "C";
            this.rbC.Text = "C";
            this.rbC.UseVisualStyleBackColor = true;
            // 
            // rbD
            // 
            this.rbD.AutoSize = true;
            this.rbD.Location = new System.Drawing.Point(307, 65);
            this.rbD.Name = "rbD";
            this.rbD.Size = new System.Drawing.Size(33, 17);
            this.rbD.TabIndex = 16;
            this.rbD.TabStop = true;
            this.rbD.Tag = "D";
            this.rbD.Text = "D";
            this.rbD.UseVisualStyleBackColor = true;
            // 
            // rbE
            // 
            this.rbE.AutoSize = true;
            this.rbE.Location = new System.Drawing.Point(267, 65);
            this.rbE.Name = "rbE";
            this.rbE.Size = new System.Drawing.Size(31, 17);
            this.rbE.TabIndex = 15;
            this.rbE.TabStop = true;
            this.rbE.Tag = "E";
            this.rbE.Text = "E";
            this.rbE.UseVisualStyleBackColor = true;
            // 
            // rbF
            // 
            this.rbF.AutoSize = true;
            this.rbF.Location = new System.Drawing.Point(227, 65);
            this.rbF.Name = "rbF";
            this.rbF.Size = new System.Drawing.Size(33, 17);
            this.rbF.TabIndex = 14;
            this.rbF.TabStop = true;
            this.rbF.Tag = "F";
            this.rbF.Text = "F";
            this.rbF.UseVisualStyleBackColor = true;
            // 
            // rbG
            // 
            this.rbG.AutoSize = true;
            this.rbG.Location = new System.Drawing.Point(187, 65);
            this.rbG.Name = "rbG";
            this.rbG.Size = new System.Drawing.Size(32, 17);
            this.rbG.TabIndex = 13;
            this.rbG.TabStop = true;
            this.rbG.Tag = "G";
            this.rbG.Text = "G";
            this.rbG.UseVisualStyleBackColor = true;
            // 
            // rbH
            // 
            this.rbH.AutoSize = true;
            this.rbH.Location = new System.Drawing.Point(147, 65);
            this.rbH.Name = "rbH";
            this.rbH.Size = new System.Drawing.Size(33, 17);
            this.rbH.TabIndex = 12;
            this.rbH.TabStop = true;
            this.rbH.Tag = "H";
            this.rbH.Text = "H";
            this.rbH.UseVisualStyleBackColor = true;
            // 
            // rbI
            // 
            this.rbI.AutoSize = true;
            this.rbI.Location = new System.Drawing.Point(107, 65);
            this.rbI.Name = "rbI";
            this.rbI.Size = new System.Drawing.Size(30, 17);
            this.rbI.TabIndex = 11;
            this.rbI.TabStop = true;
            this.rbI.Tag = "I";
            this.rbI.Text = "I";
            this.rbI.UseVisualStyleBackColor = true;
            // 
            // rbJ
            // 
            this.rbJ.AutoSize = true;
            this.rbJ.Location = new System.Drawing.Point(67, 65);
            this.rbJ.Name = "rbJ";
            this.rbJ.Size = new System.Drawing.Size(31, 17);
            this.rbJ.TabIndex = 10;
            this.rbJ.TabStop = true;
            this.rbJ.Tag = "J";
            this.rbJ.Text = "J";
            this.rbJ.UseVisualStyleBackColor = true;
            // 
            // rbK
            // 
            this.rbK.AutoSize = true;
            this.rbK.Location = new System.Drawing.Point(27, 65);
            this.rbK.Name = "rbK";
            this.rbK.Size = new System.Drawing.Size(30, 17);
            this.rbK.TabIndex = 9;
            this.rbK.TabStop = true;
            this.rbK.Tag = "K";
            this.rbK.Text = "K";
            this.rbK.UseVisualStyleBackColor = true;
            // 
            // rbL
            // 
            this.rbL.AutoSize = true;
            this.rbL.Location = new System.Drawing.Point(347, 35);
            this.rbL.Name = "rbL";
            this.rbL.Size = new System.Drawing.Size(29, 17);
            this.rbL.TabIndex = 8;
            this.rbL.TabStop = true;
            this.rbL.Tag = "L";
            this.rbL.Text = "L";
            this.rbL.UseVisualStyleBackColor = true;
            // 
            // rbM
            // 
            this.rbM.AutoSize = true;
            this.rbM.Location = new System.Drawing.Point(307, 35);
            this.rbM.Name = "rbM";
            this.rbM.Size = new System.Drawing.Size(32, 17);
            this.rbM.TabIndex = 7;
            this.rbM.TabStop = true;
            this.rbM.Tag = "M";
            this.rbM.Text = "M";
            this.rbM.UseVisualStyleBackColor = true;
            // 
            // rbN
            // 
            this.rbN.AutoSize = true;
            this.rbN.Location = new System.Drawing.Point(267, 35);
            this.rbN.Name = "rbN";
            this.rbN.Size = new System.Drawing.Size(32, 17);
            this.rbN.TabIndex = 6;
            this.rbN.TabStop = true;
            this.rbN.Tag = "N";
            this.rbN.Text = "N";
            this.rbN.UseVisualStyleBackColor = true;
            // 
            // rbO
            // 
            this.rbO.AutoSize = true;
            this.rbO.Location = new System.Drawing.Point(227, 35);
            this.rbO.Name = "rbO";
            this.rbO.Size = new System.Drawing.Size(31, 17);
            this.rbO.TabIndex = 5;
            this.rbO.TabStop = true;
            this.rbO.Tag = "O";
            this.rbO.Text = "O";
            this.rbO.UseVisualStyleBackColor = true;
            // 
            // rbP
            // 
            this.rbP.AutoSize = true;
            this.rbP.Location = new System.Drawing.Point(187, 35);
            this.rbP.Name = "rbP";
            this.rbP.Size = new System.Drawing.Size(31, 17);
            this.rbP.TabIndex = 4;
            this.rbP.TabStop = true;
            this.rbP.Tag = "P";
            this.rbP.Text = "P";
            this.rbP.UseVisualStyleBackColor = true;
            // 
            // rbQ
            // 
            this.rbQ.AutoSize = true;
            this.rbQ.Location = new System.Drawing.Point(147, 35);
            this.rbQ.Name = "rbQ";
            this.rbQ.Size = new System.Drawing.Size(32, 17);
            this.rbQ.TabIndex = 3;
            this.rbQ.TabStop = true;
            this.rbQ.Tag = "Q";
            this.rbQ.Text = "Q";
            this.rbQ.UseVisualStyleBackColor = true;
            // 
            // rbR
            // 
            this.rbR.AutoSize = true;
            this.rbR.Location = new System.Drawing.Point(107, 35);
            this.rbR.Name = "rbR";
            this.rbR.Size = new System.Drawing.Size(32, 17);
            this.rbR.TabIndex = 2;
            this.rbR.TabStop = true;
            this.rbR.Tag = "R";
            this.rbR.Text = "R";
            this.rbR.UseVisualStyleBackColor = true;
            // 
            // rbS
            // 
            this.rbS.AutoSize = true;
            this.rbS.Location = new System.Drawing.Point(67, 35);
            this.rbS.Name = "rbS";
            this.rbS.Size = new System.Drawing.Size(31, 17);
            this.rbS.TabIndex = 1;
            this.rbS.TabStop = true;
            this.rbS.Tag = "S";
            this.rbS.Text = "S";
            this.rbS.UseVisualStyleBackColor = true;
            // 
            // rbT
            // 
            this.rbT.AutoSize = true;
            this.rbT.Location = new System.Drawing.Point(27, 35);
            this.rbT.Name = "rbT";
            this.rbT.Size = new System.Drawing.Size(32, 17);
            this.rbT.TabIndex = 0;
            this.rbT.TabStop = true;
            this.rbT.Tag = "T";
            this.rbT.Text = "T";
            this.rbT.UseVisualStyleBackColor = true;
            // 
            // NoFilterDriveLetterInputBoxFrm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(410, 215);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlBtns);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NoFilterDriveLetterInputBoxFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NoFilterDriveLetterInputBoxFrm";
            ((System.ComponentModel.ISupportInitialize)(this.pnlBtns)).EndInit();
            this.pnlBtns.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pnlMain)).EndInit();
            this.pnlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcOptions)).EndInit();
            this.gcOptions.ResumeLayout(false);
            this.gcOptions.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
