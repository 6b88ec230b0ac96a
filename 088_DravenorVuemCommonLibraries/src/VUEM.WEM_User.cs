/*
 * Helpers for user and group kinds: mapping a type code to an icon index, and testing whether a
 * name is a bare claims name or an object-id form.
 */
using System.Linq;

namespace Dravenor.Vuem.Common.Libraries
{
    public static class WemUser
    {
        public enum WemUserType
        {
            ADUser = 1,
            ADGroup = 2,
            AzureADUser = 16,
            AzureADGroup = 32
        };

        /// <summary>
        /// Any code outside the four types falls back to index 0, the same index as ADUser; for
        /// example, 16 gives 2 and 5 gives 0.
        /// </summary>
        public static int ConvertUserTypeToIconIndex(int type)
        {
            switch ((WemUserType)type)
            {
                case WemUserType.ADUser:
                    return 0;
                case WemUserType.ADGroup:
                    return 1;
                case WemUserType.AzureADUser:
                    return 2;
                case WemUserType.AzureADGroup:
                    return 3;
                default:
                    return 0;
            }
        }

        public static bool IsUniversalClaimsName(string name)
        {
            switch (name.Split('\\').Count())
            {
                case 1:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsUniversalClaimsOid(string name)
        {
            // The single-string StartsWith overload compares with the current culture.
            return name.StartsWith("@{oid=");
        }
    }
}
