using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    /// <summary>
    /// The list checks and the by-value comparison that the rule and condition classes use.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>True when the list is not null and holds at least one item.</summary>
        public static bool IsNotNullOrEmpty<T>(this ICollection<T> items)
        {
            return items != null && items.Count > 0;
        }

        public static bool HasItems<T>(this ICollection<T> items)
        {
            return items.IsNotNullOrEmpty();
        }

        public static bool IsSome<T>(this ICollection<T> items)
        {
            return items.IsNotNullOrEmpty();
        }

        public static bool ValidateList<T>(this ICollection<T> items)
        {
            return items.IsNotNullOrEmpty();
        }

        /// <summary>Equal by value: the conditions' own CompareTo gives 0.</summary>
        public static bool IsEqualByValue(this PrivilegeMgmt.PrivilegeMgmtModel.Conditions.ConditionBase condition, PrivilegeMgmt.PrivilegeMgmtModel.Conditions.ConditionBase other)
        {
            return condition.CompareTo(other) == 0;
        }
    }
}
