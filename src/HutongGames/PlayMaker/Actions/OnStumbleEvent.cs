/*
 * Subscribes to the MovementController's stumble event on entry and fires StumbleEvent on the
 * first stumble, whatever its direction; OnExit unsubscribes so the handler does not outlive the
 * state.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Physics )]
	public class OnStumbleEvent : AbstractEntityAction<MovementController>
	{
		public FsmEvent StumbleEvent;

		protected override void OnValidatedEnter()
		{
			_component.OnStumble += SendEvent;

		}



		protected void SendEvent( float stumbleDirection )
		{
			Fsm.Event( StumbleEvent );
			Finish();
		}

		protected void OnFinish()
		{
			_component.OnStumble -= SendEvent;
		}

		public override void OnExit()
		{
			if( _component != null )
			{
				OnFinish();
			}
			base.OnExit();
		}
	}
}
