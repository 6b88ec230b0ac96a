using Microsoft.Win32;

namespace Dravenor.Common.Data.Tasks
{
	/// <summary>
	/// Specifies the actions that can be executed over registry.
	/// </summary>
	public enum RegistryModificationType
	{
		DeleteValue,
		DeleteKey,
		SetValue,
		CompareValue
	}

	public enum RegistryCompareOperation
	{
		/// <summary>
		/// Unknown is set to -1, so Equal gets zero and is the default value.
		/// </summary>
		Unknown = -1,
		Equal,
		NotEqual,
		Less,
		LessOrEqual,
		Greater,
		GreaterOrEqual,
		Contains
	}
}
