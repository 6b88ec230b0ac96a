/*
 * Checks that the assigned-printer comparer orders assignments by the name of the printer each one
 * references, looked up in the printer list it is given. Printer 1 is Zeta and printer 2 is Alpha,
 * so after sorting the IdPrinter values read 2, 1.
 */
using System.Collections.Generic;
using Dravenor.Vuem.Common.Libraries;
using Xunit;

namespace Tests.DravenorVuemCommonLibraries
{
    public class AssignedObjectsNameComparerTests
    {
        [Fact]
        public void AssignedPrinters_SortByTheNameOfTheirPrinter()
        {
            var printers = new List<VUEMPrinter>
            {
                new VUEMPrinter { IdPrinter = 1, Name = "Zeta" },
                new VUEMPrinter { IdPrinter = 2, Name = "Alpha" },
            };
            var assigned = new List<VUEMAssignedPrinter>
            {
                new VUEMAssignedPrinter { IdAssignedPrinter = 10, IdPrinter = 1 },
                new VUEMAssignedPrinter { IdAssignedPrinter = 11, IdPrinter = 2 },
            };

            assigned.Sort(new VuemAssignedPrinterObjectsNameComparer(printers));

            Assert.Equal(new long[] { 2, 1 }, assigned.ConvertAll(a => a.IdPrinter).ToArray());
        }
    }
}
