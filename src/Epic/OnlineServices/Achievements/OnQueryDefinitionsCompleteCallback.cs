/*
 * Defines the definitions-query completion callback, as a typed public delegate and an internal
 * Cdecl delegate taking a raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Achievements
{
	public delegate void OnQueryDefinitionsCompleteCallback(OnQueryDefinitionsCompleteCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryDefinitionsCompleteCallbackInternal(IntPtr data);
}
