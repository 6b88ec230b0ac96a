/*
 * A dialog that shows 26 check boxes and lets the user choose drive letters from them. The
 * constructor checks each box whose Tag string appears in the caller's list. Closing the form
 * collects the Tags of the checked boxes into a new list, which GetResultItem returns. The caller
 * should construct the form, show it, and read the result only after it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Dravenor.Vuem.Common.Ui
{
    public sealed class DriveLetterInputBoxFrm : VuemDialogBoxFrm
    {
        private PanelControl pnlButtons;
        private SimpleButton btnOk;
        private SimpleButton btnCancel;
        private GroupControl grpButtons;
        private PanelControl pnlMain;
        private GroupControl pnlPrompt;
        private CheckEdit chkDrive08;
        private CheckEdit chkDrive07;
        private CheckEdit chkDrive06;
        private CheckEdit chkDrive05;
        private CheckEdit chkDrive04;
        private CheckEdit chkDrive03;
        private CheckEdit chkDrive02;
        private CheckEdit chkDrive01;
        private CheckEdit chkDrive00;
        private CheckEdit chkDrive25;
        private CheckEdit chkDrive24;
        private CheckEdit chkDrive23;
        private CheckEdit chkDrive22;
        private CheckEdit chkDrive21;
        private CheckEdit chkDrive20;
        private CheckEdit chkDrive19;
        private CheckEdit chkDrive18;
        private CheckEdit chkDrive17;
        private CheckEdit chkDrive16;
        private CheckEdit chkDrive15;
        private CheckEdit chkDrive14;
        private CheckEdit chkDrive13;
        private CheckEdit chkDrive12;
        private CheckEdit chkDrive11;
        private CheckEdit chkDrive10;
        private CheckEdit chkDrive09;
        /// <summary>
        /// The caller's list, kept by reference and only read here, to choose which boxes start
        /// checked.
        /// </summary>
        private readonly List<string> _currentlyUsedOrAvailableDriveLetters;
        /// <summary>
        /// Stays null until the form closes; then it holds the Tag of each checked box, in
        /// pnlPrompt.Controls order.
        /// </summary>
        private List<string> _availableDriveLetters;

        public DriveLetterInputBoxFrm(string title, string promptText, List<string> drvletters)
        {
            InitializeComponent();
            this._currentlyUsedOrAvailableDriveLetters = drvletters;
            this.Text = title;
            this.pnlPrompt.Text = promptText;

            // Must run after InitializeComponent, because Tags are assigned there; List.Contains
            // matches each Tag with default, case-sensitive string equality.
            CheckGivenDriveLetters();
        }

        private void CheckGivenDriveLetters()
        {
            foreach (var cb in this.pnlPrompt.Controls.OfType<CheckEdit>().Where(k => this._currentlyUsedOrAvailableDriveLetters.Contains(k.Tag.ToString())))
            {
                cb.Checked = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Rebuilt on every close, whether OK or Cancel closed the form, so the list reflects
            // the check states at that moment.
            this._availableDriveLetters = new List<string>();
            this.pnlPrompt.Controls.OfType<CheckEdit>().Where(k => k.Checked).ToList().ForEach(d => this._availableDriveLetters.Add(d.Tag.ToString()));
            base.OnClosing(e);
        }

        /// <summary>
        /// Returns null if called before the form has closed.
        /// </summary>
        public List<string> GetResultItem()
        {
            return this._availableDriveLetters;
        }

        /// <summary>
        /// Lays out the boxes in rows at y 35, 65 and 95, spaced 40 pixels apart; each box's Tag
        /// equals its caption, and that string is what gets matched and returned.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlButtons = new PanelControl();
            this.grpButtons = new GroupControl();
            this.btnCancel = new SimpleButton();
            this.btnOk = new SimpleButton();
            this.pnlMain = new PanelControl();
            this.pnlPrompt = new GroupControl();
            this.chkDrive25 = new CheckEdit();
            this.chkDrive24 = new CheckEdit();
            this.chkDrive23 = new CheckEdit();
            this.chkDrive22 = new CheckEdit();
            this.chkDrive21 = new CheckEdit();
            this.chkDrive20 = new CheckEdit();
            this.chkDrive19 = new CheckEdit();
            this.chkDrive18 = new CheckEdit();
            this.chkDrive17 = new CheckEdit();
            this.chkDrive16 = new CheckEdit();
            this.chkDrive15 = new CheckEdit();
            this.chkDrive14 = new CheckEdit();
            this.chkDrive13 = new CheckEdit();
            this.chkDrive12 = new CheckEdit();
            this.chkDrive11 = new CheckEdit();
            this.chkDrive10 = new CheckEdit();
            this.chkDrive09 = new CheckEdit();
            this.chkDrive08 = new CheckEdit();
            this.chkDrive07 = new CheckEdit();
            this.chkDrive06 = new CheckEdit();
            this.chkDrive05 = new CheckEdit();
            this.chkDrive04 = new CheckEdit();
            this.chkDrive03 = new CheckEdit();
            this.chkDrive02 = new CheckEdit();
            this.chkDrive01 = new CheckEdit();
            this.chkDrive00 = new CheckEdit();
            ((ISupportInitialize)this.pnlButtons).BeginInit();
            this.pnlButtons.SuspendLayout();
            ((ISupportInitialize)this.grpButtons).BeginInit();
            this.grpButtons.SuspendLayout();
            ((ISupportInitialize)this.pnlMain).BeginInit();
            this.pnlMain.SuspendLayout();
            ((ISupportInitialize)this.pnlPrompt).BeginInit();
            this.pnlPrompt.SuspendLayout();
            ((ISupportInitialize)this.chkDrive25.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive24.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive23.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive22.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive21.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive20.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive19.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive18.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive17.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive16.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive15.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive14.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive13.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive12.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive11.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive10.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive09.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive08.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive07.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive06.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive05.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive04.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive03.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive02.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive01.Properties).BeginInit();
            ((ISupportInitialize)this.chkDrive00.Properties).BeginInit();
            this.SuspendLayout();

            this.pnlButtons.Controls.Add(this.grpButtons);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new Point(0, 136);
            this.pnlButtons.Name = StringDecoder.Decode(-1377596033);
            this.pnlButtons.Size = new Size(410, 60);
            this.pnlButtons.TabIndex = 2;

            this.grpButtons.Controls.Add(this.btnCancel);
            this.grpButtons.Controls.Add(this.btnOk);
            this.grpButtons.Dock = DockStyle.Fill;
            this.grpButtons.Location = new Point(2, 2);
            this.grpButtons.Name = StringDecoder.Decode(-1377596077);
            this.grpButtons.Size = new Size(406, 56);
            this.grpButtons.TabIndex = 0;
            this.grpButtons.Text = StringDecoder.Decode(-1377595999);

            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(313, 26);
            this.btnCancel.Name = StringDecoder.Decode(-1377595981);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = StringDecoder.Decode(-1377596025);

            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(217, 26);
            this.btnOk.Name = StringDecoder.Decode(-1377596014);
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = StringDecoder.Decode(-1377595934);

            this.pnlMain.Controls.Add(this.pnlPrompt);
            this.pnlMain.Dock = DockStyle.Fill;
            this.pnlMain.Location = new Point(0, 0);
            this.pnlMain.Name = StringDecoder.Decode(-1377596333);
            this.pnlMain.Size = new Size(410, 136);
            this.pnlMain.TabIndex = 1;

            this.pnlPrompt.Controls.Add(this.chkDrive25);
            this.pnlPrompt.Controls.Add(this.chkDrive24);
            this.pnlPrompt.Controls.Add(this.chkDrive23);
            this.pnlPrompt.Controls.Add(this.chkDrive22);
            this.pnlPrompt.Controls.Add(this.chkDrive21);
            this.pnlPrompt.Controls.Add(this.chkDrive20);
            this.pnlPrompt.Controls.Add(this.chkDrive19);
            this.pnlPrompt.Controls.Add(this.chkDrive18);
            this.pnlPrompt.Controls.Add(this.chkDrive17);
            this.pnlPrompt.Controls.Add(this.chkDrive16);
            this.pnlPrompt.Controls.Add(this.chkDrive15);
            this.pnlPrompt.Controls.Add(this.chkDrive14);
            this.pnlPrompt.Controls.Add(this.chkDrive13);
            this.pnlPrompt.Controls.Add(this.chkDrive12);
            this.pnlPrompt.Controls.Add(this.chkDrive11);
            this.pnlPrompt.Controls.Add(this.chkDrive10);
            this.pnlPrompt.Controls.Add(this.chkDrive09);
            this.pnlPrompt.Controls.Add(this.chkDrive08);
            this.pnlPrompt.Controls.Add(this.chkDrive07);
            this.pnlPrompt.Controls.Add(this.chkDrive06);
            this.pnlPrompt.Controls.Add(this.chkDrive05);
            this.pnlPrompt.Controls.Add(this.chkDrive04);
            this.pnlPrompt.Controls.Add(this.chkDrive03);
            this.pnlPrompt.Controls.Add(this.chkDrive02);
            this.pnlPrompt.Controls.Add(this.chkDrive01);
            this.pnlPrompt.Controls.Add(this.chkDrive00);
            this.pnlPrompt.Dock = DockStyle.Fill;
            this.pnlPrompt.Location = new Point(2, 2);
            this.pnlPrompt.Name = StringDecoder.Decode(-1377596246);
            this.pnlPrompt.Size = new Size(406, 132);
            this.pnlPrompt.TabIndex = 0;
            this.pnlPrompt.Text = StringDecoder.Decode(-1377596285);

            this.chkDrive25.Location = new Point(307, 95);
            this.chkDrive25.Name = StringDecoder.Decode(-1377596258);
            this.chkDrive25.Properties.Caption = StringDecoder.Decode(-1377596182);
            this.chkDrive25.Size = new Size(31, 19);
            this.chkDrive25.TabIndex = 25;
            this.chkDrive25.Tag = StringDecoder.Decode(-1377596182);

            this.chkDrive24.Location = new Point(267, 95);
            this.chkDrive24.Name = StringDecoder.Decode(-1377596174);
            this.chkDrive24.Properties.Caption = StringDecoder.Decode(-1377596162);
            this.chkDrive24.Size = new Size(31, 19);
            this.chkDrive24.TabIndex = 24;
            this.chkDrive24.Tag = StringDecoder.Decode(-1377596162);

            this.chkDrive23.Location = new Point(227, 95);
            this.chkDrive23.Name = StringDecoder.Decode(-1377596218);
            this.chkDrive23.Properties.Caption = StringDecoder.Decode(-1377596206);
            this.chkDrive23.Size = new Size(31, 19);
            this.chkDrive23.TabIndex = 23;
            this.chkDrive23.Tag = StringDecoder.Decode(-1377596206);

            this.chkDrive22.Location = new Point(187, 95);
            this.chkDrive22.Name = StringDecoder.Decode(-1377596198);
            this.chkDrive22.Properties.Caption = StringDecoder.Decode(-1377595610);
            this.chkDrive22.Size = new Size(35, 19);
            this.chkDrive22.TabIndex = 22;
            this.chkDrive22.Tag = StringDecoder.Decode(-1377595610);

            this.chkDrive21.Location = new Point(147, 95);
            this.chkDrive21.Name = StringDecoder.Decode(-1377595602);
            this.chkDrive21.Properties.Caption = StringDecoder.Decode(-1377595590);
            this.chkDrive21.Size = new Size(31, 19);
            this.chkDrive21.TabIndex = 21;
            this.chkDrive21.Tag = StringDecoder.Decode(-1377595590);

            this.chkDrive20.Location = new Point(107, 95);
            this.chkDrive20.Name = StringDecoder.Decode(-1377595646);
            this.chkDrive20.Properties.Caption = StringDecoder.Decode(-1377595634);
            this.chkDrive20.Size = new Size(32, 19);
            this.chkDrive20.TabIndex = 20;
            this.chkDrive20.Tag = StringDecoder.Decode(-1377595634);

            this.chkDrive19.Location = new Point(67, 95);
            this.chkDrive19.Name = StringDecoder.Decode(-1377595626);
            this.chkDrive19.Properties.Caption = StringDecoder.Decode(-1377595550);
            this.chkDrive19.Size = new Size(31, 19);
            this.chkDrive19.TabIndex = 19;
            this.chkDrive19.Tag = StringDecoder.Decode(-1377595550);

            this.chkDrive18.Location = new Point(27, 95);
            this.chkDrive18.Name = StringDecoder.Decode(-1377595542);
            this.chkDrive18.Properties.Caption = StringDecoder.Decode(-1377595530);
            this.chkDrive18.Size = new Size(31, 19);
            this.chkDrive18.TabIndex = 18;
            this.chkDrive18.Tag = StringDecoder.Decode(-1377595530);

            this.chkDrive17.Location = new Point(347, 65);
            this.chkDrive17.Name = StringDecoder.Decode(-1377595522);
            this.chkDrive17.Properties.Caption = StringDecoder.Decode(-1377595574);
            this.chkDrive17.Size = new Size(32, 19);
            this.chkDrive17.TabIndex = 17;
            this.chkDrive17.Tag = StringDecoder.Decode(-1377595574);

            this.chkDrive16.Location = new Point(307, 65);
            this.chkDrive16.Name = StringDecoder.Decode(-1377595566);
            this.chkDrive16.Properties.Caption = StringDecoder.Decode(-1377595554);
            this.chkDrive16.Size = new Size(33, 19);
            this.chkDrive16.TabIndex = 16;
            this.chkDrive16.Tag = StringDecoder.Decode(-1377595554);

            this.chkDrive15.Location = new Point(267, 65);
            this.chkDrive15.Name = StringDecoder.Decode(-1377595482);
            this.chkDrive15.Properties.Caption = StringDecoder.Decode(-1377595470);
            this.chkDrive15.Size = new Size(31, 19);
            this.chkDrive15.TabIndex = 15;
            this.chkDrive15.Tag = StringDecoder.Decode(-1377595470);

            this.chkDrive14.Location = new Point(227, 65);
            this.chkDrive14.Name = StringDecoder.Decode(-1377595462);
            this.chkDrive14.Properties.Caption = StringDecoder.Decode(-1377595514);
            this.chkDrive14.Size = new Size(33, 19);
            this.chkDrive14.TabIndex = 14;
            this.chkDrive14.Tag = StringDecoder.Decode(-1377595514);

            this.chkDrive13.Location = new Point(187, 65);
            this.chkDrive13.Name = StringDecoder.Decode(-1377595506);
            this.chkDrive13.Properties.Caption = StringDecoder.Decode(-1377595494);
            this.chkDrive13.Size = new Size(32, 19);
            this.chkDrive13.TabIndex = 13;
            this.chkDrive13.Tag = StringDecoder.Decode(-1377595494);

            this.chkDrive12.Location = new Point(147, 65);
            this.chkDrive12.Name = StringDecoder.Decode(-1377595422);
            this.chkDrive12.Properties.Caption = StringDecoder.Decode(-1377595410);
            this.chkDrive12.Size = new Size(33, 19);
            this.chkDrive12.TabIndex = 12;
            this.chkDrive12.Tag = StringDecoder.Decode(-1377595410);

            this.chkDrive11.Location = new Point(107, 65);
            this.chkDrive11.Name = StringDecoder.Decode(-1377595402);
            this.chkDrive11.Properties.Caption = StringDecoder.Decode(-1377595454);
            this.chkDrive11.Size = new Size(30, 19);
            this.chkDrive11.TabIndex = 11;
            this.chkDrive11.Tag = StringDecoder.Decode(-1377595454);

            this.chkDrive10.Location = new Point(67, 65);
            this.chkDrive10.Name = StringDecoder.Decode(-1377595446);
            this.chkDrive10.Properties.Caption = StringDecoder.Decode(-1377595434);
            this.chkDrive10.Size = new Size(31, 19);
            this.chkDrive10.TabIndex = 10;
            this.chkDrive10.Tag = StringDecoder.Decode(-1377595434);

            this.chkDrive09.Location = new Point(27, 65);
            this.chkDrive09.Name = StringDecoder.Decode(-1377595426);
            this.chkDrive09.Properties.Caption = StringDecoder.Decode(-1377595862);
            this.chkDrive09.Size = new Size(30, 19);
            this.chkDrive09.TabIndex = 9;
            this.chkDrive09.Tag = StringDecoder.Decode(-1377595862);

            this.chkDrive08.Location = new Point(347, 35);
            this.chkDrive08.Name = StringDecoder.Decode(-1377595854);
            this.chkDrive08.Properties.Caption = StringDecoder.Decode(-1377595842);
            this.chkDrive08.Size = new Size(29, 19);
            this.chkDrive08.TabIndex = 8;
            this.chkDrive08.Tag = StringDecoder.Decode(-1377595842);

            this.chkDrive07.Location = new Point(307, 35);
            this.chkDrive07.Name = StringDecoder.Decode(-1377595898);
            this.chkDrive07.Properties.Caption = StringDecoder.Decode(-1377595886);
            this.chkDrive07.Size = new Size(32, 19);
            this.chkDrive07.TabIndex = 7;
            this.chkDrive07.Tag = StringDecoder.Decode(-1377595886);

            this.chkDrive06.Location = new Point(267, 35);
            this.chkDrive06.Name = StringDecoder.Decode(-1377595878);
            this.chkDrive06.Properties.Caption = StringDecoder.Decode(-1377595802);
            this.chkDrive06.Size = new Size(32, 19);
            this.chkDrive06.TabIndex = 6;
            this.chkDrive06.Tag = StringDecoder.Decode(-1377595802);

            this.chkDrive05.Location = new Point(227, 35);
            this.chkDrive05.Name = StringDecoder.Decode(-1377595794);
            this.chkDrive05.Properties.Caption = StringDecoder.Decode(-1377595782);
            this.chkDrive05.Size = new Size(31, 19);
            this.chkDrive05.TabIndex = 5;
            this.chkDrive05.Tag = StringDecoder.Decode(-1377595782);

            this.chkDrive04.Location = new Point(187, 35);
            this.chkDrive04.Name = StringDecoder.Decode(-1377595838);
            this.chkDrive04.Properties.Caption = StringDecoder.Decode(-1377595826);
            this.chkDrive04.Size = new Size(31, 19);
            this.chkDrive04.TabIndex = 4;
            this.chkDrive04.Tag = StringDecoder.Decode(-1377595826);

            this.chkDrive03.Location = new Point(147, 35);
            this.chkDrive03.Name = StringDecoder.Decode(-1377595818);
            this.chkDrive03.Properties.Caption = StringDecoder.Decode(-1377595742);
            this.chkDrive03.Size = new Size(32, 19);
            this.chkDrive03.TabIndex = 3;
            this.chkDrive03.Tag = StringDecoder.Decode(-1377595742);

            this.chkDrive02.Location = new Point(107, 35);
            this.chkDrive02.Name = StringDecoder.Decode(-1377595734);
            this.chkDrive02.Properties.Caption = StringDecoder.Decode(-1377595722);
            this.chkDrive02.Size = new Size(32, 19);
            this.chkDrive02.TabIndex = 2;
            this.chkDrive02.Tag = StringDecoder.Decode(-1377595722);

            this.chkDrive01.Location = new Point(67, 35);
            this.chkDrive01.Name = StringDecoder.Decode(-1377595714);
            this.chkDrive01.Properties.Caption = StringDecoder.Decode(-1377595766);
            this.chkDrive01.Size = new Size(31, 19);
            this.chkDrive01.TabIndex = 1;
            this.chkDrive01.Tag = StringDecoder.Decode(-1377595766);

            this.chkDrive00.Location = new Point(27, 35);
            this.chkDrive00.Name = StringDecoder.Decode(-1377595758);
            this.chkDrive00.Properties.Caption = StringDecoder.Decode(-1377595746);
            this.chkDrive00.Size = new Size(32, 19);
            this.chkDrive00.TabIndex = 0;
            this.chkDrive00.Tag = StringDecoder.Decode(-1377595746);

            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(410, 196);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringDecoder.Decode(-1377595674);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringDecoder.Decode(-1377595711);

            ((ISupportInitialize)this.pnlButtons).EndInit();
            this.pnlButtons.ResumeLayout(false);
            ((ISupportInitialize)this.grpButtons).EndInit();
            this.grpButtons.ResumeLayout(false);
            ((ISupportInitialize)this.pnlMain).EndInit();
            this.pnlMain.ResumeLayout(false);
            ((ISupportInitialize)this.pnlPrompt).EndInit();
            this.pnlPrompt.ResumeLayout(false);
            ((ISupportInitialize)this.chkDrive25.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive24.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive23.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive22.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive21.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive20.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive19.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive18.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive17.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive16.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive15.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive14.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive13.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive12.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive11.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive10.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive09.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive08.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive07.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive06.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive05.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive04.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive03.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive02.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive01.Properties).EndInit();
            ((ISupportInitialize)this.chkDrive00.Properties).EndInit();
            this.ResumeLayout(false);
        }
    }
}
