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

internal interface IRefreshable
{
    void Reset();
}
