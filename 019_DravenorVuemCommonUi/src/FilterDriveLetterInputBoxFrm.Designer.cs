using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dravenor.Vuem.Common.Libraries;
using System.Windows.Forms;
using System.Linq;

namespace Dravenor.Vuem.Common.Ui
{
    public sealed class FilterDriveLetterInputBoxFrm
        : VuemDialogBoxFrm
    {

        #region Fields

        private DevExpress.XtraEditors.PanelControl promptPanel;
        private DevExpress.XtraEditors.GroupControl promptGroup;
        private DevExpress.XtraEditors.ComboBoxEdit filterRuleComboBox;

        private DevExpress.XtraEditors.PanelControl buttonsPanel;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.GroupControl buttonsGroup;

        private DevExpress.XtraEditors.PanelControl drivesPanel;
        private DevExpress.XtraEditors.GroupControl drivesGroup;
        private RadioButton rbDriveI;
        private RadioButton rbDriveH;
        private RadioButton rbDriveG;
        private RadioButton rbDriveF;
        private RadioButton rbDriveE;
        private RadioButton rbDriveD;
        private RadioButton rbDriveC;
        private RadioButton rbDriveB;
        private RadioButton rbDriveA;
        private RadioButton rbDriveZ;
        private RadioButton rbDriveY;
        private RadioButton rbDriveX;
        private RadioButton rbDriveW;
        private RadioButton rbDriveV;
        private RadioButton rbDriveU;
        private RadioButton rbDriveT;
        private RadioButton rbDriveS;
        private RadioButton rbDriveR;
        private RadioButton rbDriveQ;
        private RadioButton rbDriveP;
        private RadioButton rbDriveO;
        private RadioButton rbDriveN;
        private RadioButton rbDriveM;
        private RadioButton rbDriveL;
        private RadioButton rbDriveK;
        private RadioButton rbDriveJ;
        private readonly List<VUEMFilterRule> filterRules;
        private readonly List<string> excludedDriveLetters;
        private RadioButton rbFixedDisk;
        private RadioButton rbAllDisks;
        private KeyValuePair<VUEMFilterRule, string> resultItem;

        #endregion Fields

        #region Constructors

        public FilterDriveLetterInputBoxFrm(string title, string promptText,
            List<VUEMFilterRule> filterRulesList, List<string> excludedDrvletters)
        {
            InitializeComponent();

            filterRules = filterRulesList;
            excludedDriveLetters = excludedDrvletters;

            this.Text = title;
            promptGroup.Text = promptText;

            RemoveThisDriveIfExists();
            RemoveAllDriveIfExists();
            InitializeComboValues();
            InitializeDriveLetters();
        }

        #endregion Constructors

        #region Methods

        private void RemoveThisDriveIfExists()
        {
            if (excludedDriveLetters.Contains(Strings.VuemRuleFilterFixedDiskDrvLetter))
            {
                excludedDriveLetters.Remove(Strings.VuemRuleFilterFixedDiskDrvLetter);
            }
        }

        private void RemoveAllDriveIfExists()
        {
            if (excludedDriveLetters.Contains(Strings.VuemRuleFilterAllDiskDrvLetter))
            {
                excludedDriveLetters.Remove(Strings.VuemRuleFilterAllDiskDrvLetter);
            }
        }

        private void InitializeDriveLetters()
        {
            foreach (var rb in drivesGroup.Controls.OfType<RadioButton>().Where(x => excludedDriveLetters.Contains(x.Tag.ToString())))
            {
                rb.Enabled = false;
            }

            var notusedDriveLetter = GetDriveLetters().Where(x => !excludedDriveLetters.Contains(x)).ToList();
            notusedDriveLetter.Sort();
            var firdrv = drivesGroup.Controls.OfType<RadioButton>().FirstOrDefault(x => x.Tag.ToString() == notusedDriveLetter.FirstOrDefault());
            if (firdrv != null)
            {
                firdrv.Checked = true;
            }
            
        }

        private static IEnumerable<string> GetDriveLetters()
        {
            return new List<string>()
            {
                "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
                "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z"
            };
        }

        private void InitializeComboValues()
        {
            if (filterRules == null)
            {
                return;
            }

            foreach (var rule in filterRules)
            {
                filterRuleComboBox.Properties.Items.Add(rule.Name);
            }

            if (filterRuleComboBox.Properties.Items.Count > 0)
            {
                filterRuleComboBox.SelectedItem = filterRuleComboBox.Properties.Items[0];
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            var filterSelected = filterRules?.FirstOrDefault(IsSelectedFilterRule) ?? default(VUEMFilterRule);

            var driveSelected = drivesGroup.Controls.OfType<RadioButton>().FirstOrDefault(x => x.Checked);
            if (driveSelected != null)
            {
                var idSelected = driveSelected.Tag.ToString();
                resultItem = new KeyValuePair<VUEMFilterRule, string>(filterSelected, idSelected);
            }

            base.OnClosing(e);
        }

        public KeyValuePair<VUEMFilterRule, string> GetResultItem()
        {
            return resultItem;
        }


        private void InitializeComponent()
        {
            promptPanel = new DevExpress.XtraEditors.PanelControl();
            promptGroup = new DevExpress.XtraEditors.GroupControl();
            filterRuleComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            buttonsPanel = new DevExpress.XtraEditors.PanelControl();
            buttonsGroup = new DevExpress.XtraEditors.GroupControl();
            cancelButton = new DevExpress.XtraEditors.SimpleButton();
            okButton = new DevExpress.XtraEditors.SimpleButton();
            drivesPanel = new DevExpress.XtraEditors.PanelControl();
            drivesGroup = new DevExpress.XtraEditors.GroupControl();
            rbAllDisks = new System.Windows.Forms.RadioButton();
            rbFixedDisk = new System.Windows.Forms.RadioButton();
            rbDriveZ = new System.Windows.Forms.RadioButton();
            rbDriveY = new System.Windows.Forms.RadioButton();
            rbDriveX = new System.Windows.Forms.RadioButton();
            rbDriveW = new System.Windows.Forms.RadioButton();
            rbDriveV = new System.Windows.Forms.RadioButton();
            rbDriveU = new System.Windows.Forms.RadioButton();
            rbDriveT = new System.Windows.Forms.RadioButton();
            rbDriveS = new System.Windows.Forms.RadioButton();
            rbDriveR = new System.Windows.Forms.RadioButton();
            rbDriveQ = new System.Windows.Forms.RadioButton();
            rbDriveP = new System.Windows.Forms.RadioButton();
            rbDriveO = new System.Windows.Forms.RadioButton();
            rbDriveN = new System.Windows.Forms.RadioButton();
            rbDriveM = new System.Windows.Forms.RadioButton();
            rbDriveL = new System.Windows.Forms.RadioButton();
            rbDriveK = new System.Windows.Forms.RadioButton();
            rbDriveJ = new System.Windows.Forms.RadioButton();
            rbDriveI = new System.Windows.Forms.RadioButton();
            rbDriveH = new System.Windows.Forms.RadioButton();
            rbDriveG = new System.Windows.Forms.RadioButton();
            rbDriveF = new System.Windows.Forms.RadioButton();
            rbDriveE = new System.Windows.Forms.RadioButton();
            rbDriveD = new System.Windows.Forms.RadioButton();
            rbDriveC = new System.Windows.Forms.RadioButton();
            rbDriveB = new System.Windows.Forms.RadioButton();
            rbDriveA = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.promptPanel)).BeginInit();
            this.promptPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.promptGroup)).BeginInit();
            this.promptGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.filterRuleComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonsPanel)).BeginInit();
            this.buttonsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.buttonsGroup)).BeginInit();
            this.buttonsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.drivesPanel)).BeginInit();
            this.drivesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.drivesGroup)).BeginInit();
            this.drivesGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // promptPanel
            // 
            this.promptPanel.Controls.Add(this.promptGroup);
            this.promptPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.promptPanel.Location = new System.Drawing.Point(0, 0);
            this.promptPanel.Name = "groupControl1";
            this.promptPanel.Size = new System.Drawing.Size(410, 92);
            this.promptPanel.TabIndex = 0;
            // 
            // promptGroup
            // 
            this.promptGroup.Controls.Add(this.filterRuleComboBox);
            this.promptGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.promptGroup.Location = new System.Drawing.Point(2, 2);
            this.promptGroup.Name = "groupControl4";
            this.promptGroup.Size = new System.Drawing.Size(406, 88);
            this.promptGroup.TabIndex = 0;
            this.promptGroup.Text = "groupControl4";
            // 
            // filterRuleComboBox
            // 
            this.filterRuleComboBox.Location = new System.Drawing.Point(29, 38);
            this.filterRuleComboBox.Name = "comboBoxEdit2";
            this.filterRuleComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.filterRuleComboBox.Properties.Sorted = true;
            this.filterRuleComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.filterRuleComboBox.Size = new System.Drawing.Size(359, 20);
            this.filterRuleComboBox.TabIndex = 0;
            // 
            // buttonsPanel
            // 
            this.buttonsPanel.Controls.Add(this.buttonsGroup);
            this.buttonsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonsPanel.Location = new System.Drawing.Point(0, 254);
            this.buttonsPanel.Name = "groupControl2";
            this.buttonsPanel.Size = new System.Drawing.Size(410, 56);
            this.buttonsPanel.TabIndex = 2;
            // 
            // buttonsGroup
            // 
            this.buttonsGroup.Controls.Add(this.cancelButton);
            this.buttonsGroup.Controls.Add(this.okButton);
            this.buttonsGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonsGroup.Location = new System.Drawing.Point(2, 2);
            this.buttonsGroup.Name = "groupControl5";
            this.buttonsGroup.Size = new System.Drawing.Size(406, 52);
            this.buttonsGroup.TabIndex = 0;
            this.buttonsGroup.Text = "groupControl5";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(313, 26);
            this.cancelButton.Name = "simpleButton8";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "simpleButton8";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(217, 26);
            this.okButton.Name = "simpleButton7";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "simpleButton7";
            // 
            // drivesPanel
            // 
            this.drivesPanel.Controls.Add(this.drivesGroup);
            this.drivesPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.drivesPanel.Location = new System.Drawing.Point(0, 92);
            this.drivesPanel.Name = "groupControl3";
            this.drivesPanel.Size = new System.Drawing.Size(410, 162);
            this.drivesPanel.TabIndex = 1;
            // 
            // drivesGroup
            // 
            this.drivesGroup.Controls.Add(this.rbAllDisks);
            this.drivesGroup.Controls.Add(this.rbFixedDisk);
            this.drivesGroup.Controls.Add(this.rbDriveZ);
            this.drivesGroup.Controls.Add(this.rbDriveY);
            this.drivesGroup.Controls.Add(this.rbDriveX);
            this.drivesGroup.Controls.Add(this.rbDriveW);
            this.drivesGroup.Controls.Add(this.rbDriveV);
            this.drivesGroup.Controls.Add(this.rbDriveU);
            this.drivesGroup.Controls.Add(this.rbDriveT);
            this.drivesGroup.Controls.Add(this.rbDriveS);
            this.drivesGroup.Controls.Add(this.rbDriveR);
            this.drivesGroup.Controls.Add(this.rbDriveQ);
            this.drivesGroup.Controls.Add(this.rbDriveP);
            this.drivesGroup.Controls.Add(this.rbDriveO);
            this.drivesGroup.Controls.Add(this.rbDriveN);
            this.drivesGroup.Controls.Add(this.rbDriveM);
            this.drivesGroup.Controls.Add(this.rbDriveL);
            this.drivesGroup.Controls.Add(this.rbDriveK);
            this.drivesGroup.Controls.Add(this.rbDriveJ);
            this.drivesGroup.Controls.Add(this.rbDriveI);
            this.drivesGroup.Controls.Add(this.rbDriveH);
            this.drivesGroup.Controls.Add(this.rbDriveG);
            this.drivesGroup.Controls.Add(this.rbDriveF);
            this.drivesGroup.Controls.Add(this.rbDriveE);
            this.drivesGroup.Controls.Add(this.rbDriveD);
            this.drivesGroup.Controls.Add(this.rbDriveC);
            this.drivesGroup.Controls.Add(this.rbDriveB);
            this.drivesGroup.Controls.Add(this.rbDriveA);
            this.drivesGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.drivesGroup.Location = new System.Drawing.Point(2, 2);
            this.drivesGroup.Name = "groupControl6";
            this.drivesGroup.Size = new System.Drawing.Size(406, 158);
            this.drivesGroup.TabIndex = 0;
            this.drivesGroup.Text = "groupControl6";
            // 
            // rbAllDisks
            // 
            this.rbAllDisks.AutoSize = true;
            this.rbAllDisks.Location = new System.Drawing.Point(27, 125);
            this.rbAllDisks.Name = "rb_snan";
            this.rbAllDisks.Size = new System.Drawing.Size(111, 17);
            this.rbAllDisks.TabIndex = 27;
            this.rbAllDisks.TabStop = true;
            this.rbAllDisks.Tag = Strings.VuemRuleFilterAllDiskDrvLetter;
            this.rbAllDisks.Text = "radioButton2";
            this.rbAllDisks.UseVisualStyleBackColor = true;
            // 
            // rbFixedDisk
            // 
            this.rbFixedDisk.AutoSize = true;
            this.rbFixedDisk.Location = new System.Drawing.Point(347, 95);
            this.rbFixedDisk.Name = "rb_knaFixed";
            this.rbFixedDisk.Size = new System.Drawing.Size(33, 17);
            this.rbFixedDisk.TabIndex = 26;
            this.rbFixedDisk.TabStop = true;
            this.rbFixedDisk.Tag = Strings.VuemRuleFilterFixedDiskDrvLetter;
            this.rbFixedDisk.Text = Strings.VuemRuleFilterFixedDiskDrvLetter;
            this.rbFixedDisk.UseVisualStyleBackColor = true;
            // 
            // rbDriveZ
            // 
            this.rbDriveZ.AutoSize = true;
            this.rbDriveZ.Location = new System.Drawing.Point(307, 95);
            this.rbDriveZ.Name = "rb_knaZ";
            this.rbDriveZ.Size = new System.Drawing.Size(31, 17);
            this.rbDriveZ.TabIndex = 25;
            this.rbDriveZ.TabStop = true;
            this.rbDriveZ.Tag = "Z";
            this.rbDriveZ.Text = "Z";
            this.rbDriveZ.UseVisualStyleBackColor = true;
            // 
            // rbDriveY
            // 
            this.rbDriveY.AutoSize = true;
            this.rbDriveY.Location = new System.Drawing.Point(267, 95);
            this.rbDriveY.Name = "rb_knaY";
            this.rbDriveY.Size = new System.Drawing.Size(31, 17);
            this.rbDriveY.TabIndex = 24;
            this.rbDriveY.TabStop = true;
            this.rbDriveY.Tag = "Y";
            this.rbDriveY.Text = "Y";
            this.rbDriveY.UseVisualStyleBackColor = true;
            // 
            // rbDriveX
            // 
            this.rbDriveX.AutoSize = true;
            this.rbDriveX.Location = new System.Drawing.Point(227, 95);
            this.rbDriveX.Name = "rb_knaX";
            this.rbDriveX.Size = new System.Drawing.Size(31, 17);
            this.rbDriveX.TabIndex = 23;
            this.rbDriveX.TabStop = true;
            this.rbDriveX.Tag = "X";
            this.rbDriveX.Text = "X";
            this.rbDriveX.UseVisualStyleBackColor = true;
            // 
            // rbDriveW
            // 
            this.rbDriveW.AutoSize = true;
            this.rbDriveW.Location = new System.Drawing.Point(187, 95);
            this.rbDriveW.Name = "rb_knaW";
            this.rbDriveW.Size = new System.Drawing.Size(35, 17);
            this.rbDriveW.TabIndex = 22;
            this.rbDriveW.TabStop = true;
            this.rbDriveW.Tag = "W";
            this.rbDriveW.Text = "W";
            this.rbDriveW.UseVisualStyleBackColor = true;
            // 
            // rbDriveV
            // 
            this.rbDriveV.AutoSize = true;
            this.rbDriveV.Location = new System.Drawing.Point(147, 95);
            this.rbDriveV.Name = "rb_knaV";
            this.rbDriveV.Size = new System.Drawing.Size(31, 17);
            this.rbDriveV.TabIndex = 21;
            this.rbDriveV.TabStop = true;
            this.rbDriveV.Tag = "V";
            this.rbDriveV.Text = "V";
            this.rbDriveV.UseVisualStyleBackColor = true;
            // 
            // rbDriveU
            // 
            this.rbDriveU.AutoSize = true;
            this.rbDriveU.Location = new System.Drawing.Point(107, 95);
            this.rbDriveU.Name = "rb_knaU";
            this.rbDriveU.Size = new System.Drawing.Size(32, 17);
            this.rbDriveU.TabIndex = 20;
            this.rbDriveU.TabStop = true;
            this.rbDriveU.Tag = "U";
            this.rbDriveU.Text = "U";
            this.rbDriveU.UseVisualStyleBackColor = true;
            // 
            // rbDriveT
            // 
            this.rbDriveT.AutoSize = true;
            this.rbDriveT.Location = new System.Drawing.Point(67, 95);
            this.rbDriveT.Name = "rb_knaT";
            this.rbDriveT.Size = new System.Drawing.Size(31, 17);
            this.rbDriveT.TabIndex = 19;
            this.rbDriveT.TabStop = true;
            this.rbDriveT.Tag = "T";
            this.rbDriveT.Text = "T";
            this.rbDriveT.UseVisualStyleBackColor = true;
            // 
            // rbDriveS
            // 
            this.rbDriveS.AutoSize = true;
            this.rbDriveS.Location = new System.Drawing.Point(27, 95);
            this.rbDriveS.Name = "rb_knaS";
            this.rbDriveS.Size = new System.Drawing.Size(31, 17);
            this.rbDriveS.TabIndex = 18;
            this.rbDriveS.TabStop = true;
            this.rbDriveS.Tag = "S";
            this.rbDriveS.Text = "S";
            this.rbDriveS.UseVisualStyleBackColor = true;
            // 
            // rbDriveR
            // 
            this.rbDriveR.AutoSize = true;
            this.rbDriveR.Location = new System.Drawing.Point(347, 65);
            this.rbDriveR.Name = "rb_knaR";
            this.rbDriveR.Size = new System.Drawing.Size(32, 17);
            this.rbDriveR.TabIndex = 17;
            this.rbDriveR.TabStop = true;
            this.rbDriveR.Tag = "R";
            this.rbDriveR.Text = "R";
            this.rbDriveR.UseVisualStyleBackColor = true;
            // 
            // rbDriveQ
            // 
            this.rbDriveQ.AutoSize = true;
            this.rbDriveQ.Location = new System.Drawing.Point(307, 65);
            this.rbDriveQ.Name = "rb_knaQ";
            this.rbDriveQ.Size = new System.Drawing.Size(33, 17);
            this.rbDriveQ.TabIndex = 16;
            this.rbDriveQ.TabStop = true;
            this.rbDriveQ.Tag = "Q";
            this.rbDriveQ.Text = "Q";
            this.rbDriveQ.UseVisualStyleBackColor = true;
            // 
            // rbDriveP
            // 
            this.rbDriveP.AutoSize = true;
            this.rbDriveP.Location = new System.Drawing.Point(267, 65);
            this.rbDriveP.Name = "rb_knaP";
            this.rbDriveP.Size = new System.Drawing.Size(31, 17);
            this.rbDriveP.TabIndex = 15;
            this.rbDriveP.TabStop = true;
            this.rbDriveP.Tag = "P";
            this.rbDriveP.Text = "P";
            this.rbDriveP.UseVisualStyleBackColor = true;
            // 
            // rbDriveO
            // 
            this.rbDriveO.AutoSize = true;
            this.rbDriveO.Location = new System.Drawing.Point(227, 65);
            this.rbDriveO.Name = "rb_knaO";
            this.rbDriveO.Size = new System.Drawing.Size(33, 17);
            this.rbDriveO.TabIndex = 14;
            this.rbDriveO.TabStop = true;
            this.rbDriveO.Tag = "O";
            this.rbDriveO.Text = "O";
            this.rbDriveO.UseVisualStyleBackColor = true;
            // 
            // rbDriveN
            // 
            this.rbDriveN.AutoSize = true;
            this.rbDriveN.Location = new System.Drawing.Point(187, 65);
            this.rbDriveN.Name = "rb_knaN";
            this.rbDriveN.Size = new System.Drawing.Size(32, 17);
            this.rbDriveN.TabIndex = 13;
            this.rbDriveN.TabStop = true;
            this.rbDriveN.Tag = "N";
            this.rbDriveN.Text = "N";
            this.rbDriveN.UseVisualStyleBackColor = true;
            // 
            // rbDriveM
            // 
            this.rbDriveM.AutoSize = true;
            this.rbDriveM.Location = new System.Drawing.Point(147, 65);
            this.rbDriveM.Name = "rb_knaM";
            this.rbDriveM.Size = new System.Drawing.Size(33, 17);
            this.rbDriveM.TabIndex = 12;
            this.rbDriveM.TabStop = true;
            this.rbDriveM.Tag = "M";
            this.rbDriveM.Text = "M";
            this.rbDriveM.UseVisualStyleBackColor = true;
            // 
            // rbDriveL
            // 
            this.rbDriveL.AutoSize = true;
            this.rbDriveL.Location = new System.Drawing.Point(107, 65);
            this.rbDriveL.Name = "rb_knaL";
            this.rbDriveL.Size = new System.Drawing.Size(30, 17);
            this.rbDriveL.TabIndex = 11;
            this.rbDriveL.TabStop = true;
            this.rbDriveL.Tag = "L";
            this.rbDriveL.Text = "L";
            this.rbDriveL.UseVisualStyleBackColor = true;
            // 
            // rbDriveK
            // 
            this.rbDriveK.AutoSize = true;
            this.rbDriveK.Location = new System.Drawing.Point(67, 65);
            this.rbDriveK.Name = "rb_knaK";
            this.rbDriveK.Size = new System.Drawing.Size(31, 17);
            this.rbDriveK.TabIndex = 10;
            this.rbDriveK.TabStop = true;
            this.rbDriveK.Tag = "K";
            this.rbDriveK.Text = "K";
            this.rbDriveK.UseVisualStyleBackColor = true;
            // 
            // rbDriveJ
            // 
            this.rbDriveJ.AutoSize = true;
            this.rbDriveJ.Location = new System.Drawing.Point(27, 65);
            this.rbDriveJ.Name = "rb_knaJ";
            this.rbDriveJ.Size = new System.Drawing.Size(30, 17);
            this.rbDriveJ.TabIndex = 9;
            this.rbDriveJ.TabStop = true;
            this.rbDriveJ.Tag = "J";
            this.rbDriveJ.Text = "J";
            this.rbDriveJ.UseVisualStyleBackColor = true;
            // 
            // rbDriveI
            // 
            this.rbDriveI.AutoSize = true;
            this.rbDriveI.Location = new System.Drawing.Point(347, 35);
            this.rbDriveI.Name = "rb_knaI";
            this.rbDriveI.Size = new System.Drawing.Size(29, 17);
            this.rbDriveI.TabIndex = 8;
            this.rbDriveI.TabStop = true;
            this.rbDriveI.Tag = "I";
            this.rbDriveI.Text = "I";
            this.rbDriveI.UseVisualStyleBackColor = true;
            // 
            // rbDriveH
            // 
            this.rbDriveH.AutoSize = true;
            this.rbDriveH.Location = new System.Drawing.Point(307, 35);
            this.rbDriveH.Name = "rb_knaH";
            this.rbDriveH.Size = new System.Drawing.Size(32, 17);
            this.rbDriveH.TabIndex = 7;
            this.rbDriveH.TabStop = true;
            this.rbDriveH.Tag = "H";
            this.rbDriveH.Text = "H";
            this.rbDriveH.UseVisualStyleBackColor = true;
            // 
            // rbDriveG
            // 
            this.rbDriveG.AutoSize = true;
            this.rbDriveG.Location = new System.Drawing.Point(267, 35);
            this.rbDriveG.Name = "rb_knaG";
            this.rbDriveG.Size = new System.Drawing.Size(32, 17);
            this.rbDriveG.TabIndex = 6;
            this.rbDriveG.TabStop = true;
            this.rbDriveG.Tag = "G";
            this.rbDriveG.Text = "G";
            this.rbDriveG.UseVisualStyleBackColor = true;
            // 
            // rbDriveF
            // 
            this.rbDriveF.AutoSize = true;
            this.rbDriveF.Location = new System.Drawing.Point(227, 35);
            this.rbDriveF.Name = "rb_knaF";
            this.rbDriveF.Size = new System.Drawing.Size(31, 17);
            this.rbDriveF.TabIndex = 5;
            this.rbDriveF.TabStop = true;
            this.rbDriveF.Tag = "F";
            this.rbDriveF.Text = "F";
            this.rbDriveF.UseVisualStyleBackColor = true;
            // 
            // rbDriveE
            // 
            this.rbDriveE.AutoSize = true;
            this.rbDriveE.Location = new System.Drawing.Point(187, 35);
            this.rbDriveE.Name = "rb_knaE";
            this.rbDriveE.Size = new System.Drawing.Size(31, 17);
            this.rbDriveE.TabIndex = 4;
            this.rbDriveE.TabStop = true;
            this.rbDriveE.Tag = "E";
            this.rbDriveE.Text = "E";
            this.rbDriveE.UseVisualStyleBackColor = true;
            // 
            // rbDriveD
            // 
            this.rbDriveD.AutoSize = true;
            this.rbDriveD.Location = new System.Drawing.Point(147, 35);
            this.rbDriveD.Name = "rb_knaD";
            this.rbDriveD.Size = new System.Drawing.Size(32, 17);
            this.rbDriveD.TabIndex = 3;
            this.rbDriveD.TabStop = true;
            this.rbDriveD.Tag = "D";
            this.rbDriveD.Text = "D";
            this.rbDriveD.UseVisualStyleBackColor = true;
            // 
            // rbDriveC
            // 
            this.rbDriveC.AutoSize = true;
            this.rbDriveC.Location = new System.Drawing.Point(107, 35);
            this.rbDriveC.Name = "rb_knaC";
            this.rbDriveC.Size = new System.Drawing.Size(32, 17);
            this.rbDriveC.TabIndex = 2;
            this.rbDriveC.TabStop = true;
            this.rbDriveC.Tag = "C";
            this.rbDriveC.Text = "C";
            this.rbDriveC.UseVisualStyleBackColor = true;
            // 
            // rbDriveB
            // 
            this.rbDriveB.AutoSize = true;
            this.rbDriveB.Location = new System.Drawing.Point(67, 35);
            this.rbDriveB.Name = "rb_knaB";
            this.rbDriveB.Size = new System.Drawing.Size(31, 17);
            this.rbDriveB.TabIndex = 1;
            this.rbDriveB.TabStop = true;
            this.rbDriveB.Tag = "B";
            this.rbDriveB.Text = "B";
            this.rbDriveB.UseVisualStyleBackColor = true;
            // 
            // rbDriveA
            // 
            this.rbDriveA.AutoSize = true;
            this.rbDriveA.Location = new System.Drawing.Point(27, 35);
            this.rbDriveA.Name = "rb_knaA";
            this.rbDriveA.Size = new System.Drawing.Size(32, 17);
            this.rbDriveA.TabIndex = 0;
            this.rbDriveA.TabStop = true;
            this.rbDriveA.Tag = "A";
            this.rbDriveA.Text = "A";
            this.rbDriveA.UseVisualStyleBackColor = true;
            // 
            // FilterDriveLetterInputBoxFrm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(410, 310);
            this.Controls.Add(this.promptPanel);
            this.Controls.Add(this.drivesPanel);
            this.Controls.Add(this.buttonsPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBoxFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SaveAsFrm";
            ((System.ComponentModel.ISupportInitialize)(this.promptPanel)).EndInit();
            this.promptPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.promptGroup)).EndInit();
            this.promptGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.filterRuleComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonsPanel)).EndInit();
            this.buttonsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.buttonsGroup)).EndInit();
            this.buttonsGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.drivesPanel)).EndInit();
            this.drivesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.drivesGroup)).EndInit();
            this.drivesGroup.ResumeLayout(false);
            this.drivesGroup.PerformLayout();
            this.ResumeLayout(false);

        }

        private bool IsSelectedFilterRule(VUEMFilterRule e)
        {
            return e.Name == filterRuleComboBox.SelectedItem.ToString();
        }
        #endregion Methods

    }
}
