using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
   public class VuemAssignedIniFileOpObjectsNameComparer : IComparer<VUEMAssignedIniFileOp>
    {
        readonly List<VUEMIniFileOp> _curLst;

        public VuemAssignedIniFileOpObjectsNameComparer(List<VUEMIniFileOp> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedIniFileOp x, VUEMAssignedIniFileOp y)
        {
            VUEMIniFileOp xobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == x.UniqueKey);
            VUEMIniFileOp yobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == y.UniqueKey);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
