/*
 * Server-side client auth-status callback using the common info type; the internal Cdecl delegate
 * receives only a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatServer
{
	public delegate void OnClientAuthStatusChangedCallback(Epic.OnlineServices.AntiCheatCommon.OnClientAuthStatusChangedCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnClientAuthStatusChangedCallbackInternal(IntPtr data);
}
