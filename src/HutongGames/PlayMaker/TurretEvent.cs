/*
 * Turns turret lifecycle events into FSM events. OnEnter finds the owner's TurretWeaponComponent
 * and subscribes only to the turret events whose FsmEvent is assigned. The action stays unfinished
 * until one of them fires, then sends the matching event and finishes. OnExit removes the same set
 * of handlers, using the same null checks.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    public class TurretEvent : FsmStateAction
    {
        public FsmOwnerDefault Target;
        public FsmEvent OnTurretClaimed;
        public FsmEvent OnTurretControlled;
        public FsmEvent OnTurretReleased;

        protected TurretWeaponComponent _turret;
        public override void OnEnter()
        {
            base.OnEnter();
            _turret = Fsm.GetOwnerDefaultTarget(Target)?.GetComponent<TurretWeaponComponent>();
            // With no turret there is nothing to listen to, so the action finishes with a warning
            // instead of waiting.
            if (_turret == null)
            {
                Debug.LogWarning("Failed to find turret to target for Turret event");
                Finish();
                return;
            }

            // Leaving an FsmEvent unassigned means that turret event is not listened to at all.
            if (OnTurretClaimed != null)
            {
                _turret.OnClaimed += TurretClaimed;
            }
            
            if (OnTurretControlled != null)
            {
                _turret.OnControl += TurretControlled;
            }
            
            if (OnTurretReleased != null)
            {
                _turret.OnReleased += TurretReleased;
            }
        }

        private void TurretClaimed(CoreEntity claim)
        {
            Fsm.Event(OnTurretClaimed);
            // Finish follows the event, but the handlers stay subscribed until OnExit runs.
            Finish();
        }

        private void TurretControlled(CoreEntity controller)
        {
            Fsm.Event(OnTurretControlled);
            Finish();
        }

        private void TurretReleased(CoreEntity controller)
        {
            Fsm.Event(OnTurretReleased);
            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();

            // _turret is null when OnEnter found no turret, so there is nothing to unsubscribe.
            if (_turret == null)
            {
                return;
            }

            if (OnTurretClaimed != null)
            {
                _turret.OnClaimed -= TurretClaimed;
            }
            
            if (OnTurretControlled != null)
            {
                _turret.OnControl -= TurretControlled;
            }
            
            if (OnTurretReleased != null)
            {
                _turret.OnReleased -= TurretReleased;
            }
        }
    }
}
