/*
 * Marks the Wave held in an FSM object variable as not cleared, then finishes at once.
 */
namespace HutongGames.PlayMaker.Actions
{

[ActionCategory(ActionCategory.Physics)]
public class ResetWaveAction : FsmStateAction
{
	public FsmObject Wave;

	public override void OnEnter()
	{
		if (Wave == null)
		{
			UnityEngine.Debug.LogWarning("You forgot to assign a wave to the playmaker ResetWaveAction");
		}
		(Wave?.Value as Wave)?.MarkWaveNotCleared();
		Finish();
	}
}
}
