/// <summary>
/// Reports availability, returns current state as an untyped object, and resets it.
/// </summary>
internal interface IStatusProbe
{
	bool IsAvailable();

	object GetState();

	void Reset();
}
