/*
 * Flips the aim direction of the AimingComponent on the target entity when the state is entered,
 * then finishes. A missing component logs an error and finishes without flipping.
 */
using UnityEngine;

namespace HutongGames.PlayMaker {
    [ActionCategory(ActionCategory.StateMachine)]
    public class FlipAimAction : FsmStateAction
    {
        public FsmOwnerDefault CoreEntity;

        public override void OnEnter()
        {
            base.OnEnter();
            
            var aim = Fsm.GetOwnerDefaultTarget(CoreEntity)?.GetComponent<AimingComponent>();
            if (!aim)
            {
                Debug.LogError("No aiming component was attached to the entity to flip aim");
                Finish();
                return;
            }

            aim.FlipAimDirection();
            Finish();
        }
    }
}
