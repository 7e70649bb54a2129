/*
 * Where damage to a player came from; None, at zero, is the default.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonPlayerTakeDamageSource
	{
		None,
		Player = 1,
		NonPlayerCharacter = 2,
		World = 3
	}
}
