/*
 * Tests that a flexMsgBox button closes the box with the DialogResult paired with it, that the
 * default button number is one-based (2 picks No), and that a number past the last button falls
 * back to the first. Each test clicks AcceptButton once the box is shown, so ShowDialog returns.
 */
using System.Windows.Forms;
using Dravenor.Ui.Elements;
using Xunit;

namespace Tests.CommonUi019
{
    public class FlexMsgBoxTests
    {
        [Fact]
        public void Buttons_close_with_their_own_result_and_Enter_presses_the_numbered_default()
        {
            using (var box = new flexMsgBox("Exit?", "Confirm", MessageBoxIcon.Question, "Office 2019 Black"))
            {
                box.SetButtons(new[] { "Yes", "No" }, new[] { DialogResult.Yes, DialogResult.No }, 2);
                box.SetMinSize(200, 100);
                box.Shown += (s, e) => box.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.No, box.ShowDialog());
                Assert.Equal("Confirm", box.Text);
            }
        }

        [Fact]
        public void Default_number_out_of_range_falls_back_to_the_first_button()
        {
            using (var box = new flexMsgBox("Could not start", "Agent", MessageBoxIcon.Exclamation))
            {
                // There is one label but two results, so only Report exists, and number 2 has no
                // button.
                box.SetButtons(new[] { "Report" }, new[] { DialogResult.OK, DialogResult.No }, 2);
                box.Shown += (s, e) => box.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.OK, box.ShowDialog());
            }
        }
    }
}
