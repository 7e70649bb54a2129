/*
 * Starts a camera shake on state entry. When the target resolves, the shake fades with distance
 * from the target's position; otherwise a plain global shake runs. The action finishes at once,
 * and on exit it can stop the unsourced shake using the configured fade-out.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[ActionCategory(ActionCategory.Camera)]
	public class CameraShakeAction : FsmStateAction
	{
		public FsmOwnerDefault TargetCoreEntity;
		
		public FsmFloat Duration = 1f;

		public FsmFloat FadeInTime = 0f;
		public FsmFloat FadeOutTime = 0f;

		public FsmFloat Intensity = 1f;

		public FsmFloat ShakeFallOff = -1f;

		public FsmBool StopOnExit = false;

		public override void OnEnter()
		{
			base.OnEnter();

			GameObject go = Fsm.GetOwnerDefaultTarget(TargetCoreEntity);
			if (go)
			{
				GameCamera.ShakeWithFallOff(Duration.Value, Intensity.Value, FadeInTime.Value, FadeOutTime.Value,
					ShakeFallOff.Value, go.transform.position);
			}
			else
			{
				GameCamera.Shake(Duration.Value, Intensity.Value, FadeInTime.Value, FadeOutTime.Value);
			}
			Finish();
		}

		public override void OnExit()
		{
			base.OnExit();

			// This still runs after Finish, because leaving the state calls OnExit on the action
			// regardless.
			if (StopOnExit.Value)
			{
				GameCamera.StopUnSourcedShake(FadeOutTime.Value);
			}
		}
	}
}
