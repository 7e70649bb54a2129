/*
 * Server-bound message callback: typed public delegate and internal Cdecl delegate receiving a raw
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	public delegate void OnMessageToServerCallback(OnMessageToServerCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnMessageToServerCallbackInternal(IntPtr data);
}
