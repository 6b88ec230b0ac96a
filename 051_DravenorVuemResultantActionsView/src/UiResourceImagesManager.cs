namespace Dravenor.Vuem.ResultantActionsViewer
{
    /// <summary>
    /// Named positions in the form's imageList1, the same ones the direct-assignment node
    /// builders write as numbers (24 network drive, 26 virtual drive, 49 registry value, 211 action
    /// type, 254 action group, 244 run once, 215 not run once).
    /// </summary>
    internal static class UiResourceImagesManager
    {
        internal enum VUEMResourceImage
        {
            IMG_Adap_NetDrive = 24,
            IMG_Adap_VDrive = 26,
            IMG_Reg_Key = 49,
            IMG_Command_Arrow = 211,
            IMG_DontRunOnce = 215,
            IMG_RunOnce = 244,
            IMG_Icon = 254
        }
    }
}
