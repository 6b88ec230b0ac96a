/*
 * Orders VUEMAssignedIniFileOp items by the Name of the VUEMIniFileOp in the given list that
 * shares their IdIniFileOp.
 */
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
            VUEMIniFileOp xobject = _curLst.Find(vuemObject => vuemObject.IdIniFileOp == x.IdIniFileOp);
            VUEMIniFileOp yobject = _curLst.Find(vuemObject => vuemObject.IdIniFileOp == y.IdIniFileOp);
            // Ordinal comparison is case-sensitive, so "Zeta" precedes "alpha" because 'Z' is 90
            // and 'a' is 97.
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
