/*
 * Waits for the weapon in the given slot to fire, then sends OnFireEvent and finishes. The handler
 * is attached to that slot's OnFire entry on entry and detached on exit.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Entity")]
    public class OnFireWeaponAction : AbstractEntityAction<WeaponManagerComponent>
    {
        public FsmInt WeaponSlot;
        public FsmEvent OnFireEvent;
        
        protected override void OnValidatedEnter()
        {
            _component.OnFire[WeaponSlot.Value] += OnFireWeapon;
        }
        
        private void OnFireWeapon()
        {
            Fsm.Event(OnFireEvent);
            Finish();
        }
        
        public override void OnExit()
        {
            if (_component)
            {
                // The slot index is read again here, so it must match the one used on entry for
                // the handler to be removed.
                _component.OnFire[WeaponSlot.Value] -= OnFireWeapon;
            }
        }
    }
}
