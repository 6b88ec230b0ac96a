using Dravenor.Vuem.Common.Libraries;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Ui
{
    /// <summary>
    /// The filter picker for group policy assignments: the same list, choice and result as
    /// FilterInputBoxFrm.
    /// </summary>
    public sealed class GPOFilterInputBoxFrm : FilterInputBoxFrm
    {
        public GPOFilterInputBoxFrm(string title, string promptText, List<VUEMFilterRule> filtersList)
            : base(title, promptText, filtersList)
        {
            Name = "GPOFilterInputBoxFrm";
        }
    }
}
