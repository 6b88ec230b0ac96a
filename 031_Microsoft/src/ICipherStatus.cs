/// <summary>
/// A status object offering a readiness check, state retrieval and release.
/// </summary>
internal interface ICipherStatus
{
	bool IsReady();

	object GetState();

	void Release();
}
