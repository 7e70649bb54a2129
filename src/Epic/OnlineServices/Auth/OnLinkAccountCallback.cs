/*
 * Auth account-link completion callback, typed publicly and pointer-based internally with Cdecl.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnLinkAccountCallback(LinkAccountCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLinkAccountCallbackInternal(IntPtr data);
}
