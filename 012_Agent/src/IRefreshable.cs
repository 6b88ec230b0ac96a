/// <summary>
/// Marks a type that can be refreshed on demand through a parameterless call.
/// </summary>
internal interface IRefreshable
{
	void Refresh();
}
