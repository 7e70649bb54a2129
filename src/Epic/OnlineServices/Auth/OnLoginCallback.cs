/*
 * Auth login callback: typed public delegate, Cdecl internal delegate receiving an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnLoginCallback(LoginCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLoginCallbackInternal(IntPtr data);
}
