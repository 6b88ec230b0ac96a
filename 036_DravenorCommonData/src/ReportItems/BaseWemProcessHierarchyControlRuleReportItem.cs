/*
 * Data row for one report rule: numeric id, Guid identifier, name, policy type and description.
 */
using System;

namespace Dravenor.Common.Data.ReportItems
{
    public class BaseWemProcessHierarchyControlRuleReportItem
    {
        public long RuleId { get; set; }

        public string Name { get; set; }

        public string PolicyType { get; set; }

        public string Description { get; set; }

        public Guid Identifier { get; set; }
    }
}
