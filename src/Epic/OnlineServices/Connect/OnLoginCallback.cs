/*
 * Connect login callback, distinct from the Auth login callback by namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnLoginCallback(LoginCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLoginCallbackInternal(IntPtr data);
}
