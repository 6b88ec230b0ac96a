/// <summary>
/// Declares a single parameterless Refresh method that returns no value.
/// </summary>
internal interface IRefreshable {
    void Refresh();
}
