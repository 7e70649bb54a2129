/*
 * Waits for the MovementController's knockback event and fires KnockbackEvent once the force
 * magnitude is strictly above MinKnockbackPower; e.g. with a minimum of 5, a force of (3,4) has
 * magnitude 5 and is ignored. OnExit removes the handler.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.Physics2D )]
	public class OnKnockbackEvent : AbstractEntityAction<MovementController>
	{
		public FsmEvent KnockbackEvent;
		public FsmFloat MinKnockbackPower = 0f;

		protected override void OnValidatedEnter()
		{
			_component.OnKnockback += SendEvent;

		}

		protected void SendEvent( Vector2 force )
		{
			if ( MinKnockbackPower.Value < force.magnitude )
			{
				Fsm.Event( KnockbackEvent );
				Finish();
			}

		}

		/// <summary>
		/// Called from OnExit when the state is left.
		/// </summary>
		protected void OnFinish()
		{
			_component.OnKnockback -= SendEvent;
		}

		public override void OnExit()
		{
			if ( _component != null )
			{
				OnFinish();
			}
			base.OnExit();
		}
	}
}
