internal interface IStateProvider
{
    /// <summary>
    /// Returns the document state itself, typed as IDocumentState.
    /// </summary>
    IDocumentState GetStateProvider();
}

internal interface IDocumentState
{
    bool IsReady();
    /// <summary>
    /// Untyped result; callers must cast it.
    /// </summary>
    object GetState();
    void Refresh();
}

/// <summary>
/// The one IRefreshable of the agent (001 and 012 declared it with Refresh only): refresh on
/// request, or reset to the first state.
/// </summary>
public interface IRefreshable
{
    void Refresh();
    void Reset();
}
