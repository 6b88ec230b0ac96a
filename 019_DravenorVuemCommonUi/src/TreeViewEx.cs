using System.Windows.Forms;

namespace Dravenor.Ui.Elements
{
    /// <summary>
    /// The tree view of the resultant actions screens.
    /// </summary>
    public class TreeViewEx : TreeView
    {
    }
}
