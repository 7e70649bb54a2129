/*
 * Turns off chosen groups of player input for the player that owns the entity on entering the
 * state, with one bool for each group. When EnableInputOnExit is set, exit turns back on the
 * groups whose disable flag is set. The action never calls Finish, so it stays active for the
 * whole state.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class DisablePlayerInput : AbstractEntityAction<CoreEntity>
    {
        /// <summary>
        /// Assigned on enter only when the entity has an owner. Exit uses whatever it holds at that
        /// point.
        /// </summary>
        PlayerInputComponent _input;
        public FsmBool EnableInputOnExit = false;
        public FsmBool DisableWaaaghInput = false;
        public FsmBool DisableMovementInput = false;
        public FsmBool DisableWeaponActionsInput = false;
        public FsmBool DisableWeaponCyclingInput = false;
        public FsmBool DisableWeaponQuickSwitchingInput = false;

        protected override void OnValidatedEnter()
        {
            if (_component.HasOwner)
            {
                _input = _component.Owner.InputComponent;
            }

            // Without an input component, no group is disabled and exit does nothing.
            if (_input)
            {
                // Each flag works on its own, so any combination of groups can be disabled.
                if(DisableWaaaghInput.Value){
                   _input.DisableWaaaghInput();
                }

                if(DisableMovementInput.Value){
                    _input.DisableMovementInput();
                }

                if(DisableWeaponActionsInput.Value){
                    _input.DisableWeaponActionsInput();
                }

                if(DisableWeaponCyclingInput.Value){
                    _input.DisableWeaponCyclingInput();
                }

                if(DisableWeaponQuickSwitchingInput.Value){
                    _input.DisableWeaponQuickSwappingInput();
                }
            }
        }

        public override void OnExit()
        {
            // The disable flags are read again here, so the groups re-enabled follow the flag
            // values at exit time.
            if(_input && EnableInputOnExit.Value){
                if(DisableWaaaghInput.Value){
                   _input.EnableWaaaghInput();
                }

                if(DisableMovementInput.Value){
                    _input.EnableMovementInput();
                }
                
                if(DisableWeaponActionsInput.Value){
                    _input.EnableWeaponActionsInput();
                }

                if(DisableWeaponCyclingInput.Value){
                    _input.EnableWeaponCyclingInput();
                }

                if(DisableWeaponQuickSwitchingInput.Value){
                    _input.EnableWeaponQuickSwappingInput();
                }
            }
        }
    }
}
