/*
 * Auth ID-token verification callback, public typed and internal Cdecl taking an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnVerifyIdTokenCallback(VerifyIdTokenCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnVerifyIdTokenCallbackInternal(IntPtr data);
}
