/*
 * Wraps each input dialog form in a static call that builds the form, shows it modally, and copies
 * its chosen value into the caller's ref argument only when the user confirms with OK. Every
 * helper returns the form's DialogResult so callers can tell a confirmation from a cancel. Each
 * disposes the form in a finally block, so the form is released even if showing it or reading its
 * result throws. On any result other than OK, the ref arguments keep the values the caller passed
 * in.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Vuem.Common.Ui
{
    public static class VuemDialogBoxes
    {
        /// <summary>
        /// Returns OK with selFilter set to the Name of the rule the form picked from filtersList;
        /// otherwise selFilter is left as given.
        /// </summary>
        public static DialogResult FiltersInputBox(string title, string promptText, List<VUEMFilterRule> filtersList,
            ref string selFilter)
        {
            var frmFilters = new FilterInputBoxFrm(title, promptText, filtersList);
            try
            {
                DialogResult result = frmFilters.ShowDialog();
                if (result == DialogResult.OK)
                    selFilter = frmFilters.GetResultItem().Name;
                return result;
            }
            finally
            {
                frmFilters.Dispose();
            }
        }

        /// <summary>
        /// Same flow as FiltersInputBox, but shown through the GPO filter form.
        /// </summary>
        public static DialogResult GPOFiltersInputBox(string title, string promptText, List<VUEMFilterRule> filtersList,
             ref string selFilter)
        {
            var frmFilters = new GPOFilterInputBoxFrm(title, promptText, filtersList);
            try
            {
                DialogResult result = frmFilters.ShowDialog();
                if (result == DialogResult.OK)
                    selFilter = frmFilters.GetResultItem().Name;
                return result;
            }
            finally
            {
                frmFilters.Dispose();
            }
        }

        /// <summary>
        /// drvletter is both passed to the form and, on OK, replaced by the list the form returns,
        /// so the caller's variable then points at that list.
        /// </summary>
        public static DialogResult DriveLetterInputBox(string title, string promptText, ref List<string> drvletter)
        {
            var frmDriveLetter = new DriveLetterInputBoxFrm(title, promptText, drvletter);
            try
            {
                DialogResult result = frmDriveLetter.ShowDialog();
                if (result == DialogResult.OK)
                    drvletter = frmDriveLetter.GetResultItem();
                return result;
            }
            finally
            {
                frmDriveLetter.Dispose();
            }

        }

        public static DialogResult FilterDriveLetterInputBox(string title, string promptText,
            List<string> excludedDrvletters, List<VUEMFilterRule> filtersList,
            ref string selFilter,  ref string drvletter)
        {
            var frmDriveFilter = new FilterDriveLetterInputBoxFrm(title, promptText, filtersList, excludedDrvletters);
            try
            {
                DialogResult result = frmDriveFilter.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // The form's result pairs a filter rule with a drive letter; the rule's Name
                    // and the letter are read from two separate GetResultItem calls.
                    selFilter = frmDriveFilter.GetResultItem().Key.Name;
                    drvletter = frmDriveFilter.GetResultItem().Value;
                }
                return result;
            }
            finally
            {
                frmDriveFilter.Dispose();
            }

        }

        /// <summary>
        /// Same as FilterDriveLetterInputBox without a filter list, so only drvletter is set on OK.
        /// </summary>
        public static DialogResult NoFilterDriveLetterInputBox(string title, string promptText, List<string> excludedDrvletters
          ,  ref string drvletter)
        {
            var frmDriveFilter = new NoFilterDriveLetterInputBoxFrm(title, promptText,excludedDrvletters);
            try
            {
                DialogResult result = frmDriveFilter.ShowDialog();
                if (result == DialogResult.OK)
                {
                    drvletter = frmDriveFilter.GetResultItem();
                }
                return result;
            }
            finally
            {
                frmDriveFilter.Dispose();
            }

        }

        /// <summary>
        /// On OK, selActionType receives the integer the form reports for the chosen action group
        /// type.
        /// </summary>
        public static DialogResult ActionsGroupTypeInputBox(string title, string promptText, ref int selActionType)
        {
            var frmActionsTypes = new ActionsGroupTypeInputBoxFrm(title, promptText);
            try
            {
                DialogResult result = frmActionsTypes.ShowDialog();
                if (result == DialogResult.OK)
                    selActionType = frmActionsTypes.GetResultItem();
                return result;
            }
            finally
            {
                frmActionsTypes.Dispose();
            }
        }

    }
}
