namespace Dravenor.Common.Data
{
	/// <summary>
	/// Describes the policy json action to execute
	/// </summary>
	public enum TransformerPolicyAction
	{
		/// <summary>
		/// Each restriction has one enable member and one disable member.
		/// </summary>
		EnableCmdRestriction,
		DisableCmdRestriction,
		EnableTaskManagerRestriction,
		DisableTaskManagerRestriction,
		EnableScreenSaver,
		DisableScreenSaver,
		EnableHotKeys,
		DisableHotKeys
	}
}
