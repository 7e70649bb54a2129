/*
 * Declares achievement-unlock callbacks in two pairs, plain and V2: each public delegate takes a
 * typed info object, while its internal Cdecl twin takes only a raw IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Achievements
{
	public delegate void OnAchievementsUnlockedCallback(OnAchievementsUnlockedCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnAchievementsUnlockedCallbackInternal(IntPtr data);

	public delegate void OnAchievementsUnlockedCallbackV2(OnAchievementsUnlockedCallbackV2Info data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnAchievementsUnlockedCallbackV2Internal(IntPtr data);
}
