/*
 * Orders assigned ports by the Name of the VUEMPort in the supplied list that shares their IdPort.
 */
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
   public class VuemAssignedPortObjectsNameComparer : IComparer<VUEMAssignedPort>
    {
        readonly List<VUEMPort> _curLst;

        public VuemAssignedPortObjectsNameComparer(List<VUEMPort> curLst)
        {
            _curLst = curLst;
        }

        public int Compare(VUEMAssignedPort x, VUEMAssignedPort y)
        {
            VUEMPort xobject = _curLst.Find(vuemObject => vuemObject.IdPort == x.IdPort);
            VUEMPort yobject = _curLst.Find(vuemObject => vuemObject.IdPort == y.IdPort);
            // CompareOrdinal ranks a null Name before any non-null one and treats two nulls as
            // equal.
            return string.CompareOrdinal(xobject.Name, yobject.Name);
        }
    }
}
