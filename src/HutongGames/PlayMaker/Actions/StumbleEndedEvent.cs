/*
 * Fires StumbleEndEvent and finishes as soon as the AnimationComponent reports it is not
 * stumbling, checking on entry and then on each update.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Physics )]
	public class StumbleEndedEvent : AbstractEntityAction<AnimationComponent>
	{
		public FsmEvent StumbleEndEvent;

		protected override void OnValidatedEnter()
		{
			if ( !_component.Stumbling )
			{
				Fsm.Event( StumbleEndEvent );
				Finish();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
			if ( !_component.Stumbling )
			{
				Fsm.Event( StumbleEndEvent );
				Finish();
			}
		}
	}
}
