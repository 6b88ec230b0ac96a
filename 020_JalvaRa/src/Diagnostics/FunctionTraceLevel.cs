/*
 * Ordered trace verbosity; leveled messages are written when their level does not exceed the
 * configured maximum.
 */
namespace JalvaRa.Diagnostics
{
	public enum FunctionTraceLevel
	{
		Off = 0,
		Error = 1,
		Activity = 3,
		ActivityDetails = 4,
		Short = 5,
		Verbose = 7,
		Full = 9
	}
}
