/*
 * Orders VUEMAssignedRegValue items by the Name of the VUEMRegValue whose IdRegValue matches,
 * found in the list given at construction.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public class VuemAssignedRegValueObjectsNameComparer : IComparer<VUEMAssignedRegValue>
    {
        readonly List<VUEMRegValue> _curLst;

        public VuemAssignedRegValueObjectsNameComparer(List<VUEMRegValue> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedRegValue x, VUEMAssignedRegValue y)
        {
            VUEMRegValue xobject = _curLst.Find(vuemObject => vuemObject.IdRegValue == x.IdRegValue);
            VUEMRegValue yobject = _curLst.Find(vuemObject => vuemObject.IdRegValue == y.IdRegValue);
            // A negative result puts x first, and equal Names give zero, so an unstable sort such
            // as List.Sort may leave those items in either order.
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
