namespace Dravenor.Vuem.Common.Libraries.GroupPolicy
{
    /// <summary>
    /// Values are explicit so stored operations keep their meaning; SetValue is the zero default.
    /// </summary>
    public enum RegOperationAction : int
    {
        SetValue = 0,
        DeleteValue = 1,
        CreateKey = 2,
        DeleteKey = 3,
        DeleteAllValues = 4
    }

    public enum RegOperationScope : int
    {
        Machine = 0,
        User = 1
    }

}
