/*
 * Player-achievement query completion arrives through these delegates: the public one gets typed
 * info, the internal Cdecl one an IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Achievements
{
	public delegate void OnQueryPlayerAchievementsCompleteCallback(OnQueryPlayerAchievementsCompleteCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryPlayerAchievementsCompleteCallbackInternal(IntPtr data);
}
