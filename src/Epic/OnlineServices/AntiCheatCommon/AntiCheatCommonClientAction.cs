/*
 * Actions the anti-cheat layer can request for a client; zero means Invalid.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonClientAction
	{
		Invalid,
		RemovePlayer = 1
	}
}
