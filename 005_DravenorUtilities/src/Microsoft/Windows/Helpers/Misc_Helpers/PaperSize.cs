namespace Dravenor.Utilities.Microsoft.Windows.Helpers.Misc_Helpers
{
    /// <summary>
    /// DEVMODE dmPaperSize values.
    /// </summary>
    public enum PaperSize
    {
        DMPAPER_LETTER = 1,
        DMPAPER_LEGAL = 5,
        DMPAPER_A3 = 8,
        DMPAPER_A4 = 9,
        DMPAPER_A5 = 11,
    }

    /// <summary>
    /// DEVMODE dmDefaultSource values.
    /// </summary>
    public enum PaperSource
    {
        DMBIN_UPPER = 1,
        DMBIN_LOWER = 2,
        DMBIN_MANUAL = 4,
        DMBIN_AUTO = 7,
    }
}
