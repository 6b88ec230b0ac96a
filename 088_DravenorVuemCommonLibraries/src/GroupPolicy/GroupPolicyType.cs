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
        DeleteAllValues = 4,

        // Names other parts use for these values.
        CREATE_KEY = CreateKey,
        DELETE_KEY = DeleteKey,
        DELETE_VALUE = DeleteValue,
        DELETE_ALL_VALUES = DeleteAllValues,
        UPDATE = SetValue,
    }

    public enum RegOperationScope : int
    {
        Machine = 0,
        User = 1,

        // Names other parts use for these values.
        MACHINE = Machine,
        USER = User,
        ForComputer = Machine,
        ForUser = User,
    }

}
