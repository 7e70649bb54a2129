/*
 * In OnValidatedEnter, passes NewGroundedSpeedModifier to the _component field's
 * SetGroundedSpeedModifier and finishes immediately, so the value is applied once per state entry.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker {
	
	/// <summary>
	/// Sets the Grounded Speed Modifier.
	/// </summary>
	[ActionCategory(ActionCategory.StateMachine)]
	public class SetGroundedSpeedModifier : AbstractEntityAction<AnimationComponent>
	{
		public FsmFloat NewGroundedSpeedModifier = 1.0f;

		protected override void OnValidatedEnter()
		{
			_component.SetGroundedSpeedModifier(NewGroundedSpeedModifier.Value);
			Finish();
		}
	}
}
