/*
 * Outcome of damage to a player, from None at zero to Eliminated.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonPlayerTakeDamageResult
	{
		None,
		Downed = 1,
		Eliminated = 2
	}
}
