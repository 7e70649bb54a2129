/*
 * Server-side client action-required callback over the common info type, with a Cdecl
 * pointer-taking internal twin.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatServer
{
	public delegate void OnClientActionRequiredCallback(Epic.OnlineServices.AntiCheatCommon.OnClientActionRequiredCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnClientActionRequiredCallbackInternal(IntPtr data);
}
