// Stands in for Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel.PolicyElement
// (Windows application-control policy model assembly, not on NuGet): only the Compare helper
// that callers use.
using System;

namespace Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel
{
    public static class PolicyElement
    {
        /// <summary>Null-safe comparison: null sorts first, two nulls are equal.</summary>
        public static int Compare<T>(T x, T y) where T : class, IComparable<T>
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            return x.CompareTo(y);
        }
    }
}
