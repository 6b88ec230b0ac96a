namespace Dravenor.Vuem.SelfServices
{
    public partial class BaseManagePrintersFrm
    {
        private sealed partial class PrinterSelectionContext
        {
            /// <summary>
            /// Makes the chosen printer the user's system default; true when that succeeded.
            /// </summary>
            public bool IsDefaultPrinterApplied()
            {
                return Owner.printersController.SetUserDefaultPrinter(PrinterName);
            }
        }
    }
}
