/*
 * Auth token kinds; Client is zero and so the default.
 */
namespace Epic.OnlineServices.Auth
{
	public enum AuthTokenType
	{
		Client,
		User = 1
	}
}
