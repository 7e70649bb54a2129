/*
 * Auth logout callback, public with typed info, internal Cdecl with a raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnLogoutCallback(LogoutCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLogoutCallbackInternal(IntPtr data);
}
