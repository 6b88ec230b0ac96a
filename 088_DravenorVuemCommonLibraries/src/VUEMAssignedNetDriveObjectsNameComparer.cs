/*
 * Compares VUEMAssignedNetDrive items by finding each one's IdNetDrive in a list of VUEMNetDrive
 * entries and comparing their Names ordinally.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class VuemAssignedNetDriveObjectsNameComparer : IComparer<VUEMAssignedNetDrive>
    {
        readonly List<VUEMNetDrive> _curLst;

        public VuemAssignedNetDriveObjectsNameComparer(List<VUEMNetDrive> curLst)
        {
            // Only the reference is kept, so later edits to the list change the results of later
            // comparisons.
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedNetDrive x, VUEMAssignedNetDrive y)
        {
            VUEMNetDrive xobject = _curLst.Find(vuemObject => vuemObject.IdNetDrive == x.IdNetDrive);
            VUEMNetDrive yobject = _curLst.Find(vuemObject => vuemObject.IdNetDrive == y.IdNetDrive);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
