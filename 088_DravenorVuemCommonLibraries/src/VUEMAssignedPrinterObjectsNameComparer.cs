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
            VUEMPrinter xobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == x.UniqueKey);
            VUEMPrinter yobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == y.UniqueKey);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
