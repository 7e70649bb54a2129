/*
 * Hands a turret to the owner's WeaponManagerComponent and then watches for its release. OnEnter
 * finds the turret and the manager, logging and finishing if either is missing. It then asks the
 * manager to take control and subscribes to the turret's OnReleased. When the manager has a player
 * owner, it also subscribes to that player's interact input. The action finishes at once, but its
 * handlers stay subscribed until OnExit removes them, so the state must stay active for the
 * release event to reach the FSM.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class ControlTurretAction : FsmStateAction
    {
        public FsmOwnerDefault CoreEntity;
        public FsmGameObject Turret;
        public FsmEvent OnTurretReleased;

        private TurretWeaponComponent _turret;
        private WeaponManagerComponent _controllingWeaponManager;

        public override void OnEnter()
        {
            base.OnEnter();
            if (Turret.Value != null)
            {
                _turret = Turret.Value.GetComponent<TurretWeaponComponent>();
            }

            if (!_turret)
            {
                Debug.LogError("No turret found to control");
                Finish();
                return;
            }

            _controllingWeaponManager = Fsm.GetOwnerDefaultTarget(CoreEntity)?.GetComponent<WeaponManagerComponent>();
            if (!_controllingWeaponManager)
            {
                Debug.LogError("No entity found to control the turret");
                Finish();
                return;
            }
            
            
            // The result of TryControlTurret is not checked; the subscriptions below are made
            // either way.
            _controllingWeaponManager.TryControlTurret(_turret);
            
            //If we're taking control of the turret and there's a player attached to our weapon manager, then we should subscribe to input events
            if (_controllingWeaponManager.HasOwner)
            {
                _controllingWeaponManager.Owner.InputComponent.OnPressedInteract += OnTryReleaseTurret;
            }
            
            _turret.OnReleased += OnReleasedTurret;
            Finish();
        }

        /// <summary>
        /// Pressing interact only asks the manager to release the turret; the turret's OnReleased
        /// callback then raises the FSM event.
        /// </summary>
        private void OnTryReleaseTurret(ZENMERENPlayer player)
        {
            if (_controllingWeaponManager)
            {
                _controllingWeaponManager.TryReleaseTurret();
            }
        }

        /// <summary>
        /// Forwards any release of this turret to the FSM, whatever caused it.
        /// </summary>
        private void OnReleasedTurret(CoreEntity controller)
        {
            Fsm.Event(OnTurretReleased);
        }

        /// <summary>
        /// Unsubscribes both handlers so a stale state cannot react to later input or releases.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            if (_controllingWeaponManager && _controllingWeaponManager.HasOwner)
            {
                _controllingWeaponManager.Owner.InputComponent.OnPressedInteract -= OnTryReleaseTurret;
            }

            if (_turret)
            {
                _turret.OnReleased -= OnReleasedTurret;
            }
        }
    }
}
