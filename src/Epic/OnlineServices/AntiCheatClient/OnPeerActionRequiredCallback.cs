/*
 * Peer action-required callback, reusing the common client action-required info type; its internal
 * twin takes a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	public delegate void OnPeerActionRequiredCallback(Epic.OnlineServices.AntiCheatCommon.OnClientActionRequiredCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnPeerActionRequiredCallbackInternal(IntPtr data);
}
