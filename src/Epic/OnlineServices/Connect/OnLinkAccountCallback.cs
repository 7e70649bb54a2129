/*
 * Connect account-link callback; same name as the Auth one, kept apart by namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Connect
{
	public delegate void OnLinkAccountCallback(LinkAccountCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLinkAccountCallbackInternal(IntPtr data);
}
