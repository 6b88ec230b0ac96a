using System;

namespace Dravenor.Common.Data
{
	/// <summary>
	/// Defines a license state that is exchanged between service and UI.
	/// </summary>
	[Serializable]
	[Flags]
	public enum LicensingState
	{
		Valid = 0x00,
		/// <summary>
		/// Valid is zero, so HasFlag(Valid) is true for every value; compare with ==.
		/// </summary>
		Invalid = 0x01
	}
}
