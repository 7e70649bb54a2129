/*
 * SetDirty accepts an Fsm and returns without doing anything.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker
{

public class UpdateHelper
{
	private static bool editorPrefLoaded;

	public static void SetDirty(Fsm fsm)
	{
	}
}
}
