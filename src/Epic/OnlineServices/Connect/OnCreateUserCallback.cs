/*
 * Connect user-creation callback, typed publicly and raw-pointer based internally.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnCreateUserCallback(CreateUserCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnCreateUserCallbackInternal(IntPtr data);
}
