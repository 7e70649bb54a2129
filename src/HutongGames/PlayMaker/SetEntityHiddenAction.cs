/*
 * Hides or shows an entity's CoreEntity on entry and, with ResetOnExit, applies the opposite state
 * on exit with no delay. Hiding uses BlendOutTime and showing uses BlendInTime, so Hidden true
 * gives SetHidden(true, BlendOutTime, Delay) and then SetHidden(false, BlendInTime, 0).
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class SetEntityHiddenAction : FsmStateAction
	{
		public FsmBool Hidden = true;
		public FsmFloat BlendInTime = 0.0f;
		public FsmFloat BlendOutTime = 0.0f;
		public FsmBool ResetOnExit = true;
		public FsmFloat Delay = 0.0f;
		public FsmOwnerDefault CoreEntity;
		protected CoreEntity _coreEntity;

		public override void OnEnter()
		{
			base.OnEnter();
            _coreEntity = Fsm.GetOwnerDefaultTarget(CoreEntity)?.GetComponent<CoreEntity>();
            // Entities without a weapon manager component are rejected in the same way as missing
            // ones.
            if(!_coreEntity || !_coreEntity.HasWeaponManagerComponent)
			{
				Debug.LogError("No coreentity found to hide");
				Finish();
				return;
			}
			
			_coreEntity.SetHidden(Hidden.Value, (Hidden.Value ? BlendOutTime.Value : BlendInTime.Value), Delay.Value);

			if(!ResetOnExit.Value)
			{
				Finish();
			}
		}

		public override void OnExit() {
			base.OnExit();

			if(!ResetOnExit.Value || !_coreEntity)
			{
				return;
			}

			_coreEntity.SetHidden(!Hidden.Value, (!Hidden.Value ? BlendOutTime.Value : BlendInTime.Value), 0.0f);
		}
	}
}
