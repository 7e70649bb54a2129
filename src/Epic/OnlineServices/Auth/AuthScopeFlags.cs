/*
 * Auth scope bits, each a distinct power of two, combinable by OR.
 */
using System;

namespace Epic.OnlineServices.Auth
{
	[Flags]
	public enum AuthScopeFlags
	{
		NoFlags,
		BasicProfile = 1,
		FriendsList = 2,
		Presence = 4,
		FriendsManagement = 8,
		Email = 16
	}
}
