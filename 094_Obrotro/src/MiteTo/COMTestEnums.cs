/*
 * Internal enums holding the numeric values of Windows COM activation contexts, authentication
 * capabilities, class registration flags and RPC authentication and impersonation levels.
 */
namespace Obrotro.MiteTo
{
	/// <summary>
	/// Values are single bits, so contexts combine with bitwise OR; for example INPROC_SERVER |
	/// LOCAL_SERVER is 5.
	/// </summary>
	internal enum CLSCTX
	{
		INPROC_SERVER = 1,
		INPROC_HANDLER = 2,
		LOCAL_SERVER = 4,
		INPROC_SERVER16 = 8,
		REMOTE_SERVER = 0x10,
		INPROC_HANDLER16 = 0x20,
		RESERVED1 = 0x40,
		RESERVED2 = 0x80,
		RESERVED3 = 0x100,
		RESERVED4 = 0x200,
		NO_CODE_DOWNLOAD = 0x400,
		RESERVED5 = 0x800,
		NO_CUSTOM_MARSHAL = 0x1000,
		ENABLE_CODE_DOWNLOAD = 0x2000,
		NO_FAILURE_LOG = 0x4000,
		DISABLE_AAA = 0x8000,
		ENABLE_AAA = 0x10000,
		FROM_DEFAULT_CONTEXT = 0x20000,
		ACTIVATE_32_BIT_SERVER = 0x40000,
		ACTIVATE_64_BIT_SERVER = 0x80000
	}

	internal enum EOLE_AUTHENTICATION_CAPABILITIES
	{
		NONE = 0,
		MUTUAL_AUTH = 1,
		SECURE_REFS = 2,
		ACCESS_CONTROL = 4,
		APPID = 8,
		DYNAMIC = 0x10,
		STATIC_CLOAKING = 0x20,
		DYNAMIC_CLOAKING = 0x40,
		ANY_AUTHORITY = 0x80,
		MAKE_FULLSIC = 0x100,
		REQUIRE_FULLSIC = 0x200,
		AUTO_IMPERSONATE = 0x400,
		DEFAULT = 0x800,
		DISABLE_AAA = 0x1000,
		NO_CUSTOM_MARSHAL = 0x2000
	}

	/// <summary>
	/// SINGLEUSE is 0, so it is what remains when no other flag is set.
	/// </summary>
	internal enum REGCLS
	{
		SINGLEUSE = 0,
		MULTIPLEUSE = 1,
		MULTI_SEPARATE = 2,
		SUSPENDED = 4,
		SURROGATE = 8
	}

	/// <summary>
	/// Members have no explicit values, so they count up from 0: DEFAULT is 0 and PKT_PRIVACY is 6.
	/// </summary>
	internal enum RPC_C_AUTHN_LEVEL
	{
		DEFAULT,
		NONE,
		CONNECT,
		CALL,
		PKT,
		PKT_INTEGRITY,
		PKT_PRIVACY
	}

	internal enum RPC_C_IMP_LEVEL
	{
		DEFAULT,
		ANONYMOUS,
		IDENTIFY,
		IMPERSONATE,
		DELEGATE
	}
}
