/*
 * Server-to-client message callback shares the common message info type; its internal Cdecl form
 * takes an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatServer
{
	public delegate void OnMessageToClientCallback(Epic.OnlineServices.AntiCheatCommon.OnMessageToClientCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnMessageToClientCallbackInternal(IntPtr data);
}
