/*
 * Client platforms numbered 1 to 8, with Unknown at zero as default.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonClientPlatform
	{
		Unknown,
		Windows = 1,
		Mac = 2,
		Linux = 3,
		Xbox = 4,
		PlayStation = 5,
		Nintendo = 6,
		iOS = 7,
		Android = 8
	}
}
