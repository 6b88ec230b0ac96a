/// <summary>
/// Supplies IStatusProbe instances through CreateProbe for callers that check status.
/// </summary>
internal interface IKeySource
{
	IStatusProbe CreateProbe();
}
