/*
 * Anti-cheat client mode, where zero is Invalid, plus the peer-message callback, which reuses the
 * common message-to-client info type.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	public enum AntiCheatClientMode
	{
		Invalid,
		ClientServer = 1,
		PeerToPeer = 2
	}

	public delegate void OnMessageToPeerCallback(Epic.OnlineServices.AntiCheatCommon.OnMessageToClientCallbackInfo data);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnMessageToPeerCallbackInternal(IntPtr data);
}
