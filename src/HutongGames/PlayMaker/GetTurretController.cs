/*
 * Writes the GameObject of the entity that currently claims the owner turret into OUT_Controller.
 * It logs an error if the target has no TurretWeaponComponent.
 */
using UnityEngine;
namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class GetTurretController : FsmStateAction
    {
        public FsmOwnerDefault TurretEntity;
        public FsmGameObject OUT_Controller;
        public override void OnEnter()
        {
            base.OnEnter();
            var turretObject = Fsm.GetOwnerDefaultTarget(TurretEntity);
            var turret = turretObject ? turretObject.GetComponent<TurretWeaponComponent>() : null;
            if (!turret)
            {
                Debug.LogError("Passed gameobject is not a turret");
                Finish();
                return;
            }

            // With no claim, OUT_Controller is left untouched, so it keeps any earlier value
            // instead of being set to null.
            if (turret.CurrentClaim)
            {
                OUT_Controller.Value = turret.CurrentClaim.gameObject;
            }

            Finish();
        }
    }
}
