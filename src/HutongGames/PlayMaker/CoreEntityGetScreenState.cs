namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will send an event based on whether or not this entity<see cref="CoreEntity"/> is currently on screen or not.
	/// </summary>
	public class CoreEntityGetScreenState : AbstractEntityAction<CoreEntity>
	{
		public FsmEvent OnScreen;
		public FsmEvent OffScreen;
		public FsmBool VisibleState;
		public bool EveryFrame;

		/// <summary>
		/// The event is sent on every check, so with EveryFrame the matching event fires each
		/// frame.
		/// </summary>
		protected override void OnValidatedEnter()
		{
			VisibleCheck();
			if (!EveryFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			VisibleCheck();
		}

		protected void VisibleCheck()
		{
			VisibleState.Value = _component.IsVisible;
			if (VisibleState.Value)
			{
				Fsm.Event(OnScreen);
			}
			else
			{
				Fsm.Event(OffScreen);
			}
		}
	}
}
