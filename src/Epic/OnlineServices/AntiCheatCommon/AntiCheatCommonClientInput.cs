/*
 * Client input kinds; MouseKeyboard gets value 1 implicitly after Unknown.
 */
namespace Epic.OnlineServices.AntiCheatCommon
{
	public enum AntiCheatCommonClientInput
	{
		Unknown,
		MouseKeyboard,
		Gamepad = 2,
		TouchInput = 3
	}
}
