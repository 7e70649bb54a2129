/*
 * Claims a turret for an AI entity in one step. It reads the TurretWeaponComponent from the Turret
 * variable and the WeaponManagerComponent from the owner target, then claims the turret. If either
 * lookup fails, it logs an error and finishes without claiming.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    public class AiClaimTurretAction : FsmStateAction
    {
        public FsmOwnerDefault CoreEntity;
        public FsmGameObject Turret;

        private WeaponManagerComponent _controllingWeaponManager;
        private TurretWeaponComponent _turret;

        public override void OnEnter()
        {
            base.OnEnter();
            if (Turret.Value != null)
            {
                _turret = Turret.Value.GetComponent<TurretWeaponComponent>();
            }

            if (!_turret)
            {
                Debug.LogError("No turret found to claim");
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
            // The claim is given the manager's CoreEntity, not the owner GameObject.
            _turret.Claim(_controllingWeaponManager.CoreEntity);
            Finish();
        }
    }
}
