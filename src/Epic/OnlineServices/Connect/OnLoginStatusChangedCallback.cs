/*
 * Connect login-status change callback: typed public form, Cdecl internal form on an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnLoginStatusChangedCallback(LoginStatusChangedCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLoginStatusChangedCallbackInternal(IntPtr data);
}
