using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// This action will set the movement speed of this entity <see cref="MovementController"/> to the new value.
	/// </summary>
	[ActionCategory("Entity/MovementController")]
	public class ChangeMovementSpeed : AbstractEntityAction<MovementController>
	{
		public FsmFloat NewMovementSpeed = 0f;

		public bool RevertOnExit;

		protected override void OnValidatedEnter()
		{
			// The modifier is a ratio of the base speed, e.g. new 3 with MoveSpeed 6 gives 0.5. A
			// MoveSpeed of zero would divide by zero.
			_component.AddMovementModifier(base.Fsm.FsmComponent, new Vector2(NewMovementSpeed.Value / _component.MoveSpeed, 0f), false, 1f, 1f);
			Finish();
		}

		public override void OnExit()
		{
			// Without RevertOnExit the modifier stays on after the state ends.
			if (RevertOnExit)
			{
				_component.RemoveMovementModifier(base.Fsm.FsmComponent);
			}
		}
	}
}
