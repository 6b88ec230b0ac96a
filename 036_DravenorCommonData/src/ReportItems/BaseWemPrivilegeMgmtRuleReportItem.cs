namespace Dravenor.Common.Data.ReportItems
{
    using Dravenor.Vuem.Common.Libraries.PrivilegeMgmt;

    /// <summary>
    /// Datacontract holds the data belonging to the PrivilegeMgmt rule ReportItem
    /// </summary>
    public class BaseWemPrivilegeMgmtRuleReportItem
    {
        #region Fields
        /// <summary>
        /// Rule ID field
        /// </summary>
        private long ruleId;

        /// <summary>
        /// name field
        /// </summary>
        private string name;

        /// <summary>
        /// description field
        /// </summary>
        private string description;

        /// <summary>
        /// condition field
        /// </summary>
        private RuleType condition;

        /// <summary>
        /// identifier field
        /// </summary>
        private System.Guid identifier;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Rule ID item.
        /// </summary>
        /// <value>The rule ID.</value>
        public long RuleId
        {
            // Zero until assigned; zero is not rejected.
            get { return ruleId; }
            set { ruleId = value; }
        }

        /// <summary>
        /// Gets or sets the name item.
        /// </summary>
        /// <value>The name of object.</value>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the description item.
        /// </summary>
        /// <value>The description of the object.</value>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the Rule type item.
        /// </summary>
        /// <value>The condition of rule.</value>
        public RuleType Condition
        {
            // RuleType resolves through the PrivilegeMgmt namespace import, while the AppLocker
            // rule item imports AppLocker. Keep each import when moving code between the two
            // items.
            get { return condition; }
            set { condition = value; }
        }

        /// <summary>
        /// Gets or sets the identifier item.
        /// </summary>
        /// <value>The identifier.</value>
        public System.Guid Identifier
        {
            // Guid.Empty until assigned. It is separate from RuleId, and nothing keeps the two
            // consistent.
            get { return identifier; }
            set { identifier = value; }
        }
        #endregion
    }
}
