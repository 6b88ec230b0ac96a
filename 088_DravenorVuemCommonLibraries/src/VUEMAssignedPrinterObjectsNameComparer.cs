/*
 * Compares assigned printers through the Name of the VUEMPrinter in the held list whose IdPrinter
 * matches.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class VuemAssignedPrinterObjectsNameComparer : IComparer<VUEMAssignedPrinter>
    {
        readonly List<VUEMPrinter> _curLst;

        public VuemAssignedPrinterObjectsNameComparer(List<VUEMPrinter> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedPrinter x, VUEMAssignedPrinter y)
        {
            // Both ids must appear in the list, and each Find walks it from the start, so long
            // lists slow large sorts.
            VUEMPrinter xobject = _curLst.Find(vuemObject => vuemObject.IdPrinter == x.IdPrinter);
            VUEMPrinter yobject = _curLst.Find(vuemObject => vuemObject.IdPrinter == y.IdPrinter);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
