/*
 * Flag set for anti-cheat clients: None is zero, Admin is bit value 1.
 */
using System;

namespace Epic.OnlineServices.AntiCheatCommon
{
	[Flags]
	public enum AntiCheatCommonClientFlags
	{
		None,
		Admin = 1
	}
}
