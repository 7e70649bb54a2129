/*
 * Peer auth-status change callback, sharing the common client auth-status info type; the internal
 * Cdecl form gets a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	public delegate void OnPeerAuthStatusChangedCallback(Epic.OnlineServices.AntiCheatCommon.OnClientAuthStatusChangedCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnPeerAuthStatusChangedCallbackInternal(IntPtr data);
}
