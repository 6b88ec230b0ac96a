using System;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Event argument types of the helpers library.
    /// </summary>
    public class Library_Events
    {
        public class UtilitiesEventArgs : EventArgs
        {
        }
    }
}
