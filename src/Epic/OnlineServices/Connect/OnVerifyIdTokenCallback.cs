/*
 * Connect ID-token verification callback; shares its name with the Auth one in another namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnVerifyIdTokenCallback(VerifyIdTokenCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnVerifyIdTokenCallbackInternal(IntPtr data);
}
