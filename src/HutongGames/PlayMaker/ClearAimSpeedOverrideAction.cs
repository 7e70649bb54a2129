/*
 * Removes any aim rotation speed override on the given weapon slot of the entity's aiming
 * component, then finishes at once.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class ClearAimSpeedOverrideAction : AbstractEntityAction<AimingComponent>
    {
        public FsmInt WeaponSlot;
        protected override void OnValidatedEnter()
        {
            _component.ClearAimRotationSpeedOverride(WeaponSlot.Value);
            
            Finish();
        }
    }
}
