namespace Dravenor.Utilities.Common.Consts
{
    /// <summary>
    /// Names read from process files.
    /// </summary>
    public static class ProcessConst
    {
        /// <summary>
        /// Company name in the version information of Microsoft's own files.
        /// </summary>
        public const string MicrosoftCompanyName = "Microsoft Corporation";
    }
}
