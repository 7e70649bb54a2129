/*
 * Client auth progress states; the zero value, and thus default, is Invalid.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonClientAuthStatus
	{
		Invalid,
		LocalAuthComplete = 1,
		RemoteAuthComplete = 2
	}
}
