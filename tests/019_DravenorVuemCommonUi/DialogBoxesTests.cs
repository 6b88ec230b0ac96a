/*
 * Tests the input dialogs through DialogDriver, which runs a callback on the next dialog shown.
 * The callback inspects the dialog's controls, changes them and closes it with a result, so each
 * callback is registered just before the dialog call. The tests check that ref arguments change
 * only on OK, that excluded drive letters are disabled, and which rule and letter are preselected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Common.Ui;
using Xunit;

namespace Tests.CommonUi019
{
    public class DialogBoxesTests
    {
        /// <summary>
        /// F2 is listed before F1, yet the test expects F1 preselected, so preselection does not
        /// follow list order.
        /// </summary>
        private static readonly List<VUEMFilterRule> Rules = new List<VUEMFilterRule>
        {
            new VUEMFilterRule { Name = "F2" }, new VUEMFilterRule { Name = "F1" }
        };

        [Fact]
        public void DriveLetterInputBox_returns_ticked_letters_on_OK_and_keeps_the_list_on_Cancel()
        {
            var letters = new List<string>();
            string ticked = null;
            DialogDriver.OnNextDialog(f =>
            {
                var box = DialogDriver.All<CheckEdit>(f).First();
                box.Checked = true;
                // Each check box's Tag holds its drive letter; the first box is ticked and its
                // letter remembered.
                ticked = box.Tag.ToString();
                DialogDriver.Press(f, DialogResult.OK);
            });
            Assert.Equal(DialogResult.OK, VuemDialogBoxes.DriveLetterInputBox("t", "p", ref letters));
            // On OK the list is replaced by the ticked letters, here just the one.
            Assert.Equal(new[] { ticked }, letters);

            var kept = letters;
            DialogDriver.OnNextDialog(f =>
            {
                // The given letters come back ticked.
                Assert.True(DialogDriver.All<CheckEdit>(f).Single(c => c.Tag.ToString() == ticked).Checked);
                DialogDriver.Press(f, DialogResult.Cancel);
            });
            Assert.Equal(DialogResult.Cancel, VuemDialogBoxes.DriveLetterInputBox("t", "p", ref letters));
            // On Cancel the ref argument still refers to the same list instance.
            Assert.Same(kept, letters);
        }

        [Fact]
        public void NoFilterDriveLetterInputBox_disables_excluded_letters_and_returns_the_chosen_one()
        {
            var drive = "old";
            var cEnabled = true;
            DialogDriver.OnNextDialog(f =>
            {
                var radios = DialogDriver.All<RadioButton>(f).ToList();
                // C is in the excluded list, so its button should be disabled; E is then chosen.
                cEnabled = radios.Single(r => (string)r.Tag == "C").Enabled;
                radios.Single(r => (string)r.Tag == "E").Checked = true;
                DialogDriver.Press(f, DialogResult.OK);
            });
            var result = VuemDialogBoxes.NoFilterDriveLetterInputBox("t", "p", new List<string> { "C" }, ref drive);
            Assert.Equal(DialogResult.OK, result);
            Assert.False(cEnabled);
            Assert.Equal("E", drive);
        }

        [Fact]
        public void NoFilterDriveLetterInputBox_keeps_in_use_A_and_D_excluded()
        {
            string drive = null;
            var excluded = new List<string> { "A", "D" };
            var enabled = new List<bool>();
            DialogDriver.OnNextDialog(f =>
            {
                var radios = DialogDriver.All<RadioButton>(f).ToList();
                enabled.Add(radios.Single(r => (string)r.Tag == "A").Enabled);
                enabled.Add(radios.Single(r => (string)r.Tag == "D").Enabled);
                DialogDriver.Press(f, DialogResult.Cancel);
            });
            VuemDialogBoxes.NoFilterDriveLetterInputBox("t", "p", excluded, ref drive);
            // A and D are both disabled, and the excluded list the caller passed is left
            // unchanged.
            Assert.Equal(new[] { false, false }, enabled);
            Assert.Equal(new[] { "A", "D" }, excluded);
        }

        [Fact]
        public void NoFilterDriveLetterInputBox_returns_T_for_the_preselected_T_drive_button()
        {
            string drive = null;
            // Pressing OK with nothing changed returns the preselected T.
            DialogDriver.OnNextDialog(f => DialogDriver.Press(f, DialogResult.OK));
            var result = VuemDialogBoxes.NoFilterDriveLetterInputBox("t", "p", new List<string>(), ref drive);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("T", drive);
        }

        [Fact]
        public void FilterDriveLetterInputBox_preselects_first_rule_and_first_free_letter()
        {
            string filter = null, drive = null;
            DialogDriver.OnNextDialog(f => DialogDriver.Press(f, DialogResult.OK));
            // A and B are excluded, so the first free letter, C, is preselected.
            var result = VuemDialogBoxes.FilterDriveLetterInputBox("t", "p", new List<string> { "A", "B" }, Rules, ref filter, ref drive);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("F1", filter);
            Assert.Equal("C", drive);
        }

        [Fact]
        public void FiltersInputBox_returns_the_chosen_rule_only_on_OK()
        {
            var filter = "keep";
            DialogDriver.OnNextDialog(f =>
            {
                DialogDriver.All<ComboBoxEdit>(f).Single().SelectedItem = "F2";
                DialogDriver.Press(f, DialogResult.Cancel);
            });
            Assert.Equal(DialogResult.Cancel, VuemDialogBoxes.FiltersInputBox("t", "p", Rules, ref filter));
            // F2 was selected, but Cancel leaves the ref value as it was.
            Assert.Equal("keep", filter);

            DialogDriver.OnNextDialog(f =>
            {
                DialogDriver.All<ComboBoxEdit>(f).Single().SelectedItem = "F2";
                DialogDriver.Press(f, DialogResult.OK);
            });
            // The GPO variant returns the selected rule name on OK.
            Assert.Equal(DialogResult.OK, VuemDialogBoxes.GPOFiltersInputBox("t", "p", Rules, ref filter));
            Assert.Equal("F2", filter);
        }

        [Fact]
        public void ActionsGroupTypeInputBox_returns_the_chosen_action_type_number()
        {
            var type = 0;
            DialogDriver.OnNextDialog(f =>
            {
                DialogDriver.All<ComboBoxEdit>(f).Single().SelectedItem = "Printers";
                DialogDriver.Press(f, DialogResult.OK);
            });
            Assert.Equal(DialogResult.OK, VuemDialogBoxes.ActionsGroupTypeInputBox("t", "p", ref type));
            // The ref result is the number VuemActionTypes maps the chosen name to.
            Assert.Equal(VuemValues.VuemActionTypes["Printers"], type);
        }
    }
}
