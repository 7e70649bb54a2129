/*
 * Releases the owner turret through whichever weapon manager currently controls it, and finishes
 * at once.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class ReleaseTurretAction : FsmStateAction
    {
        public FsmOwnerDefault Turret;

        private TurretWeaponComponent _turret;
        
        public override void OnEnter()
        {
            base.OnEnter();
            var turretObject = Fsm.GetOwnerDefaultTarget(Turret);
            _turret = turretObject ? turretObject.GetComponent<TurretWeaponComponent>() : null;

            if (!_turret)
            {
                Debug.LogError("No turret found to release");
                Finish();
                return;
            }

            // A turret that nobody controls finishes silently, unlike a missing turret, which logs
            // an error.
            if (!_turret.CurrentController)
            {
                Finish();
                return;
            }
            
            // Release goes through the controller's TryReleaseTurret rather than through the
            // turret itself.
            _turret.CurrentController.TryReleaseTurret();
            Finish();
        }
    }
}
