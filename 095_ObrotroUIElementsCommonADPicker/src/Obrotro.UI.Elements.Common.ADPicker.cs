/*
 * Defines two bit-flag enums whose values combine with bitwise OR, one for locations and one for
 * object types.
 */
namespace Obrotro.UI.Elements.Common.ADPicker;

using System;

[Flags]
public enum Locations : int
{
	None = 0,
	LocalComputer = 0x00000001,
	JoinedDomain = 0x00000002,
	EnterpriseDomain = 0x00000004,
	GlobalCatalog = 0x00000008,
	ExternalDomain = 0x00000010,
	Workgroup = 0x00000020,
	UserEntered = 0x40,
	/// <summary>
	/// 0x7F sets all seven flag bits above, 0x01 through 0x40.
	/// </summary>
	All = 0x7F
}
[Flags]
public enum ObjectTypes : int
{
	None = 0,
	Users = 0x00000001,
	Groups = 0x00000002,
	Computers = 0x00000004,
	Contacts = 0x00000008,
	BuiltInGroups = 0x00000010,
	WellKnownPrincipals = 0x00000020,
	All = Users | Groups | Computers | Contacts | BuiltInGroups | WellKnownPrincipals,
}
