namespace Dravenor.Common.Data
{
	/// <summary>
	/// Defines registy access types that need to be executed with UAC elevated
	/// state with the current process owner account.
	/// </summary>
	public enum PrivilegedRegistryAction
	{
		/// <summary>
		/// Members are unnumbered, so reordering them changes their integer values.
		/// </summary>
		Create,
		Remove,
		UndoFromCurrent,
		EnsureOwnership,

		// Names other parts use for these values.
		Apply = Create,
		Delete = Remove,
		Revert = Remove
	}
}
