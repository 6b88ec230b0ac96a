using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class VuemAssignedVirtualDriveObjectsNameComparer : IComparer<VUEMAssignedVirtualDrive>
    {
        readonly List<VUEMVirtualDrive> _curLst;

        public VuemAssignedVirtualDriveObjectsNameComparer(List<VUEMVirtualDrive> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedVirtualDrive x, VUEMAssignedVirtualDrive y)
        {
            VUEMVirtualDrive xobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == x.UniqueKey);
            VUEMVirtualDrive yobject = _curLst.Find(vuemObject => vuemObject.UniqueKey == y.UniqueKey);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
