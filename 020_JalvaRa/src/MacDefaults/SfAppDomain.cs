/*
 * Numeric domain identifiers for the sync engine and sync monitor, with 1 left unassigned.
 */
namespace JalvaRa.MacDefaults
{
    public enum SfAppDomain : uint
    {
        SyncEngineDomain = 0,
		SyncMonitorDomain = 2
    }
}
