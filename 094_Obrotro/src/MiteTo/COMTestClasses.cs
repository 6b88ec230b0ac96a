/*
 * Declares COM-visible test contracts: an interface with a string method, a process and thread id
 * query and a float property, a dispatch event interface whose handler can cancel a change to that
 * float, and an internal import of the class factory interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrotro.MiteTo
{
	/// <summary>
	/// ISimpleObject Test Interface 
	/// </summary>
	[ComVisible(true), Guid("83C40736-3189-44BC-AB0F-9FB3703EA172")]
	public interface ISimpleObject
	{
		[return: MarshalAs(UnmanagedType.BStr)]
		string HelloWorld();

		void GetProcessThreadID(out uint processId, out uint threadId);

		float FloatProperty { get; set; }
	}

	/// <summary>
	/// Event Interface for SimpleObject
	/// </summary>
	[ComVisible(true), Guid("7A11E6DA-DD09-404c-8731-DB917E783501")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ISimpleObjectEvents
	{
		[DispId(1)]
		void FloatPropertyChanging(float NewValue, ref bool Cancel);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("00000001-0000-0000-C000-000000000046")]
	internal interface IClassFactory
	{
		/// <summary>
		/// PreserveSig hands back the raw HRESULT as the int result instead of turning failures
		/// into exceptions.
		/// </summary>
		[PreserveSig]
		int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

		[PreserveSig]
		int LockServer([In] [MarshalAs(UnmanagedType.Bool)] bool fLock);
	}
}
