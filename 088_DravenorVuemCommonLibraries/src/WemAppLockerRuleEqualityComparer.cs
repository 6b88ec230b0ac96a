/*
 * Compares AppLocker model rules by exact runtime type, name, description, action and collection
 * type; GetHashCode combines the same four fields, so rules that are equal get equal hashes.
 */
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using System.Collections.Generic;

namespace Dravenor.Vuem.Common.Libraries
{
    public sealed class WemAppLockerRuleEqualityComparer : IEqualityComparer<WemAppLockerRule>
    {
        public bool Equals(WemAppLockerRule x, WemAppLockerRule y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            else if (ReferenceEquals(x, null))
            {
                return false;
            }
            else if (ReferenceEquals(y, null))
            {
                return false;
            }
            else if (x.GetType() != y.GetType())
            {
                return false;
            }

            // string.Equals here is ordinal, so names that differ only in case are not equal, and
            // two null names are equal.
            return string.Equals(x.RuleName, y.RuleName)
                && string.Equals(x.Description, y.Description)
                && x.Action == y.Action
                && x.CollectionType == y.CollectionType;
        }

        public int GetHashCode(WemAppLockerRule obj)
        {
            unchecked
            {
                // Multiplies by 397 and XORs each field in an unchecked block so overflow wraps; a
                // null name or description counts as 0, and a null rule throws.
                return ((((obj.RuleName != null) ? obj.RuleName.GetHashCode() : 0) * 397
                    ^ ((obj.Description != null) ? obj.Description.GetHashCode() : 0)) * 397 ^ (int)obj.Action) * 397 ^ (int)obj.CollectionType;
            }
        }
    }
}
