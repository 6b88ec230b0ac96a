using System.Drawing;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Images laid over application icons. The image files are not part of the sources, so the
    /// overlay is a blank (transparent) placeholder.
    /// </summary>
    internal static class ResourceIcons
    {
        internal static Image Absent
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
