namespace Dravenor.Vuem.ResultantActionsViewer
{
    /// <summary>
    /// State of an action as its int State member holds it.
    /// </summary>
    internal enum VUEMItemState
    {
        Disabled = 0,
        Enabled = 1,
        Maintenance = 2
    }
}
