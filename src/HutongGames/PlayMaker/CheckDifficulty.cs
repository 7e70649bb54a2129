namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will check if the game difficulty meets the minimum difficulty and send an event based on the result.
	/// </summary>
	public class CheckDifficulty : FsmStateAction
	{
		[ObjectType(typeof(Difficulty_Internal))]
		public FsmEnum MinimumDifficulty;

		[TooltipAttribute("Sends this event when the current difficulty is higher than or equal to the MinimumDifficulty")]
		public FsmEvent TrueEvent;

		[TooltipAttribute("Sends this event when the current difficulty is lower than the MinimumDifficulty")]
		public FsmEvent FalseEvent;

		public override void OnEnter()
		{
			// Relies on the enum's numeric order matching difficulty order; equal counts as
			// meeting the minimum.
			if (GameManager.GetCurrentInternalDifficulty() >= (Difficulty_Internal)MinimumDifficulty.Value)
			{
				Fsm.Event(TrueEvent);
			}
			else
			{
				Fsm.Event(FalseEvent);
			}
			Finish();
		}
	}
}
