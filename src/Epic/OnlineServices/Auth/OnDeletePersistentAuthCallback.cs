/*
 * Persistent-auth deletion callback: public typed delegate plus an internal Cdecl one taking a raw
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{

	public delegate void OnDeletePersistentAuthCallback(DeletePersistentAuthCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnDeletePersistentAuthCallbackInternal(IntPtr data);
}
