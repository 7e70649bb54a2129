/*
 * Device ID deletion callback, with typed public and pointer-taking Cdecl internal delegates.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnDeleteDeviceIdCallback(DeleteDeviceIdCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnDeleteDeviceIdCallbackInternal(IntPtr data);
}
