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
            VUEMUserDSN xobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == x.UniqueKey);
            VUEMUserDSN yobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == y.UniqueKey);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
