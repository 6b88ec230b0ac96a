using System;

namespace Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules
{
    /// <summary>
    /// An wem-applocker-rule history item
    /// </summary>
    public class WemAppLockerRuleHistoryItem : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WemAppLockerRuleHistoryItem"/> class.
        /// </summary>
        public WemAppLockerRuleHistoryItem() { }

        /// <summary>
        /// Gets or sets the id rule.
        /// </summary>
        /// <value>
        /// The id rule.
        /// </value>
        public long IdRule { get; set; }
        /// <summary>
        /// Gets or sets the id site.
        /// </summary>
        /// <value>
        /// The id site.
        /// </value>
        public long IdSite { get; set; }
        /// <summary>
        /// Gets or sets the rule unique identifier.
        /// </summary>
        /// <value>
        /// The rule unique identifier.
        /// </value>
        public Guid RuleGuid { get; set; }
        /// <summary>
        /// Gets or sets the name of the rule.
        /// </summary>
        /// <value>
        /// The name of the rule.
        /// </value>
        public string RuleName { get; set; }
        /// <summary>
        /// Gets or sets the SID of the user.
        /// </summary>
        /// <value>
        /// The SID of the user.
        /// </value>
        public string UserSid { get; set; }

        /// <summary>
        /// A shallow copy is enough because every field is a value type or an immutable string, so
        /// clones share no mutable state.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
