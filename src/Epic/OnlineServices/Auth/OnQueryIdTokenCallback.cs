/*
 * ID-token query callback pair: typed public delegate, internal Cdecl pointer delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnQueryIdTokenCallback(QueryIdTokenCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryIdTokenCallbackInternal(IntPtr data);
}
