/*
 * Orders VUEMAssignedUserDSN items by the Name of the VUEMUserDSN in the supplied list with the
 * same IdUserDSN.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class VuemAssignedUserDsnObjectsNameComparer : IComparer<VUEMAssignedUserDSN>
    {
        readonly List<VUEMUserDSN> _curLst;

        public VuemAssignedUserDsnObjectsNameComparer(List<VUEMUserDSN> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedUserDSN x, VUEMAssignedUserDSN y)
        {
            // Lookups run on every comparison, so each compared id must exist in the list at the
            // time the sort runs.
            VUEMUserDSN xobject = _curLst.Find(vuemObject => vuemObject.IdUserDSN == x.IdUserDSN);
            VUEMUserDSN yobject = _curLst.Find(vuemObject => vuemObject.IdUserDSN == y.IdUserDSN);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
