/*
 * Sorts VUEMAssignedVirtualDrive items by the Name of the matching VUEMVirtualDrive, looked up by
 * IdVirtualDrive in the list passed to the constructor.
 */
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
            VUEMVirtualDrive xobject = _curLst.Find(vuemObject => vuemObject.IdVirtualDrive == x.IdVirtualDrive);
            VUEMVirtualDrive yobject = _curLst.Find(vuemObject => vuemObject.IdVirtualDrive == y.IdVirtualDrive);
            // Ordinal comparison uses UTF-16 code units with no culture rules, so "B" comes before
            // "a" and "é" comes after "z".
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
