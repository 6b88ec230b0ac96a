using System.Collections.Generic;

namespace Wem.PrivElevationEngine
{
    public static class ListHelper
    {
        /// <summary>
        /// The first item of a list that holds at least one.
        /// </summary>
        public static T GetFirst<T>(IList<T> items)
        {
            return items[0];
        }
    }
}
