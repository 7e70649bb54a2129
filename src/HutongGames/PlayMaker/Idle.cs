/*
 * Waits IdleForSeconds from state entry and then sends SendEvent, optionally keeping the owner's
 * AimingComponent pointed at TargetPosition on every update while idle.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class Idle : FsmStateAction
    {
        private float _timer;
        [Tooltip("The amount of seconds to stand still")]
        public FsmFloat IdleForSeconds;
        
        [Tooltip("With this you can toggle the aiming during our idle stance")]
        public FsmBool ContinueAimingWhileIdle;
        [Tooltip("The target to aim at if we want to continue aiming")]
        public FsmVector2 TargetPosition;

        [Tooltip("The event to send when the idle state is finished")] 
        public FsmEvent SendEvent;

        private AimingComponent _aimingComp;

        public override void OnEnter()
        {
            // Stores the deadline rather than the duration: entering at time 10 with 3 seconds
            // gives 13.
            _timer = IdleForSeconds.Value + Time.time;
            if (ContinueAimingWhileIdle.Value)
            {
                if (TargetPosition == null)
                {
                    Debug.LogWarning("You have no target set but still want to aim, this is not possible. I'm turning off the aiming.");
                    // Clearing the flag also keeps OnUpdate from calling into _aimingComp, which
                    // is not fetched on this path.
                    ContinueAimingWhileIdle.Value = false;
                    return;
                }

                _aimingComp = Owner.gameObject.GetComponent<AimingComponent>();
            }
        }

        public override void OnUpdate()
        {
            if (ContinueAimingWhileIdle.Value)
            {
                _aimingComp.AimAtTarget(TargetPosition.Value, 0, false);
            }

            // A zero or negative duration idles until some other event leaves the state.
            if (IdleForSeconds.Value <= 0)
                return;

            if (_timer < Time.time)
            {
                // No Finish call follows, so leaving the state depends on SendEvent causing a
                // transition.
                Fsm.Event(SendEvent);
            }
        }
    }
}
