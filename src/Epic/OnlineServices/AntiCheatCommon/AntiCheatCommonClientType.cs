/*
 * Client kinds; ProtectedClient is zero, so it is the default value.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{

	public enum AntiCheatCommonClientType
	{
		ProtectedClient,
		UnprotectedClient = 1,
		AIBot = 2
	}
}
