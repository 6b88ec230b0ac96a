using System;

namespace Dravenor.Common.Data.Tasks
{
	// Following values act as an flags
	// Deployment as 0x1 and execute 0x3 
	// 0x03 & 0x01 will result in true as execute can be also deployment
	// 0x02 & 0x01 will result in false as registry is neither executable or deployment
	/// <summary>
	/// Defines task execution types.
	/// </summary>
    [Serializable]
	public enum TaskType
	{
		// execution types
		None = 0x00,
		Deployment = 0x01,
		Registry = 0x02,
		/// <summary>
		/// Execute shares the Deployment bit, so Execute &amp; Deployment is nonzero; Registry
		/// &amp; Deployment and Special &amp; Deployment are zero.
		/// </summary>
		Execute = 0x03,
		Special = 0x04
	}	
}
