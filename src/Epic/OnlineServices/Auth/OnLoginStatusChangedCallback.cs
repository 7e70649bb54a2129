/*
 * Auth login-status change callback, with a public typed form and a Cdecl pointer form.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnLoginStatusChangedCallback(LoginStatusChangedCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLoginStatusChangedCallbackInternal(IntPtr data);
}
