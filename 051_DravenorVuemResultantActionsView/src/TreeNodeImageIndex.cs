namespace Dravenor.Vuem.ResultantActionsViewer
{
    /// <summary>
    /// Positions in the form's imageList1 for the nodes the settings and group trees build; the
    /// other builders write the same positions as numbers (244 checked, 215 unchecked, 211 setting
    /// name, 212 setting value); 196 and 197 are the user and group images.
    /// </summary>
    internal enum TreeNodeImageIndex
    {
        Settings = 211,
        Configuration = 212,
        CheckBoxUnchecked = 215,
        CheckBoxChecked = 244,
        GroupA = 196,
        Group = 197,
        GroupDisabled = 198,
        GroupFailedLookup = 199
    }
}
