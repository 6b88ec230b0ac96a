/*
 * Sorts VUEMAssignedFileSystemOp items by the Name of the VUEMFileSystemOp in a supplied list
 * whose IdFileSystemOp matches.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class VuemAssignedFileSystemOpObjectsNameComparer : IComparer<VUEMAssignedFileSystemOp>
    {
        readonly List<VUEMFileSystemOp> _curLst;

        public VuemAssignedFileSystemOpObjectsNameComparer(List<VUEMFileSystemOp> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedFileSystemOp x, VUEMAssignedFileSystemOp y)
        {
            // Each call scans the list linearly for both ids, and every compared id must be
            // present in it.
            VUEMFileSystemOp xobject = _curLst.Find(vuemObject => vuemObject.IdFileSystemOp == x.IdFileSystemOp);
            VUEMFileSystemOp yobject = _curLst.Find(vuemObject => vuemObject.IdFileSystemOp == y.IdFileSystemOp);
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
