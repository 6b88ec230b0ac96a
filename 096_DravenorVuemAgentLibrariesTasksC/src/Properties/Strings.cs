namespace Dravenor.Vuem.Agent.Libraries.Properties
{
    /// <summary>
    /// Keys of the hidden log texts the task controllers look up through Resources.GetValue. The
    /// texts are not held here: each key is its own name.
    /// </summary>
    internal static class Strings
    {
        internal const string UserPortTaskPart1 = nameof(UserPortTaskPart1);
        internal const string UserPortTaskPart2 = nameof(UserPortTaskPart2);
        internal const string UserPortTaskPart6 = nameof(UserPortTaskPart6);
        internal const string UserPortTaskPart7 = nameof(UserPortTaskPart7);
        internal const string UserPrinterTaskPart1 = nameof(UserPrinterTaskPart1);
        internal const string UserPrinterTaskPart2 = nameof(UserPrinterTaskPart2);
        internal const string UserPrinterTaskPart3 = nameof(UserPrinterTaskPart3);
        internal const string UserPrinterTaskPart4 = nameof(UserPrinterTaskPart4);
        internal const string PartOfSM30EntityProcessMessageTemplate = nameof(PartOfSM30EntityProcessMessageTemplate);
        internal const string PartOfSM30ForComputerEntityProcessMessage = nameof(PartOfSM30ForComputerEntityProcessMessage);
        internal const string PartOfSM30ForClientEntityProcessMessage = nameof(PartOfSM30ForClientEntityProcessMessage);
    }
}
