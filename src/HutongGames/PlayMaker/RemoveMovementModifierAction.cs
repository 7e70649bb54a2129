using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>
	/// Removes a movement modifier from a movement controller.
	/// </summary>
	[ActionCategory("Entity/MovementController")]
	public class RemoveMovementModifierAction : FsmStateAction
	{
		/// <summary>
		/// Removes only the modifier this FSM component registered; it is the key passed to
		/// RemoveMovementModifier.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			MovementController movementController = Fsm.GetOwnerDefaultTarget(CoreEntity)?.GetComponent<MovementController>();
			// A missing target or controller is logged as an error and the action still finishes.
			if (!movementController)
			{
				Debug.LogError("No MovementController found to modify");
				Finish();
				return;
			}


			movementController.RemoveMovementModifier(Fsm.FsmComponent);
			Finish();
		}

		/// <summary>
		/// Targeted entity that needs to remove the movement modifier.
		/// </summary>
		[Tooltip("The target entity to remove the movement modifier of")]
		public FsmOwnerDefault CoreEntity;
	}
}
