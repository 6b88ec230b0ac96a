/// <summary>
/// Declares one Create method that hands callers an IValueStore instance.
/// </summary>
internal interface IFactory {
    IValueStore Create();
}
