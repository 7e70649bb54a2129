/*
 * Device ID creation callback: public typed delegate and internal Cdecl delegate on a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnCreateDeviceIdCallback(CreateDeviceIdCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnCreateDeviceIdCallbackInternal(IntPtr data);
}
