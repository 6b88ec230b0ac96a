namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    /// <summary>
    /// The where operation type, one for each operator WhereOperation parses.
    /// </summary>
    public enum WhereOperationType
    {
        Unknown,
        And,
        Or,
        Not,
        Equal,
        NotEqual,
        More,
        Less,
        MoreEqual,
        LessEqual
    }
}
