/*
 * Overrides the aim rotation speed for one weapon slot. A value of zero or less does nothing and
 * finishes. Otherwise the override is set and either lasts until exit clears it, or stays after
 * the action finishes when ClearOverrideOnExit is off.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class OverrideAimSpeedAction : AbstractEntityAction<AimingComponent>
    {
        public FsmInt WeaponSlot;
        public FsmFloat OverrideValue;
        public FsmBool ClearOverrideOnExit = true;
        

        protected override void OnValidatedEnter()
        {
            if (OverrideValue.Value <= 0)
            {
                Finish();
                return;
            }
            _component.OverrideAimRotationSpeed(WeaponSlot.Value, OverrideValue.Value);

            if (!ClearOverrideOnExit.Value)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // This also runs when entry returned early on a non-positive value, so any existing
            // override on that slot is cleared then too.
            if (ClearOverrideOnExit.Value && _component)
            {
                _component.ClearAimRotationSpeedOverride(WeaponSlot.Value);
            }
        }
    }
}
