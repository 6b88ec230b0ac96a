/// <summary>
/// Declares three members: a boolean HasValue check, an object-returning GetValue, and Clear.
/// </summary>
internal interface IValueStore
{
    bool HasValue();
    object GetValue();
    void Clear();
}
