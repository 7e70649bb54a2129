/*
 * Anti-cheat event kinds, game or player; Invalid is zero and default.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{

	public enum AntiCheatCommonEventType
	{
		Invalid,
		GameEvent = 1,
		PlayerEvent = 2
	}
}
