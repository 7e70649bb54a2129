/*
 * Kind of damage a player took; None is zero, so it is the default.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonPlayerTakeDamageType
	{
		None,
		PointDamage = 1,
		RadialDamage = 2,
		DamageOverTime = 3
	}
}
