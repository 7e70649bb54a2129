/*
 * Equips a weapon into one slot of the weapon manager, taken from the manager's default weapons or
 * a custom weapon object. Entry resolves the choice, records the hash of the weapon already in the
 * slot, and equips the new one when it differs. With RevertOnExit the action stays active and
 * re-equips the recorded weapon on exit; otherwise it finishes at once.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.AI)]
    public class SelectWeapon : AbstractEntityAction<WeaponManagerComponent>
    {
        [ActionSection("Weapon")]
        public FsmInt Slot;
        /// <summary>
        /// With the Custom default, WeaponToSelect is used unless another option is picked.
        /// </summary>
        [ObjectType(typeof(WeaponSelection))] public FsmEnum DefaultWeapons = WeaponSelection.Custom;

        [HideIf("IsCustomSelected")]
        [ObjectType(typeof(Weapon))] public FsmObject WeaponToSelect;
        
        public FsmBool RevertOnExit = false;

        protected bool ShowCustom;
        protected Weapon _weapon;
        /// <summary>
        /// UniqueHash of the slot's weapon before the change, or default(int), zero, when the slot
        /// was empty.
        /// </summary>
        protected int _cachedWeaponHash;

        protected override void OnValidatedEnter()
        {
            switch (DefaultWeapons.Value)
            {
                case WeaponSelection.Slot_0:
                    _weapon = _component.DefaultWeapons[0];
                    break;
                case WeaponSelection.Slot_1:
                    _weapon = _component.DefaultWeapons[1];
                    break;
                case WeaponSelection.Slot_2:
                    _weapon = _component.DefaultWeapons[2];
                    break;
                case WeaponSelection.MeleeWeapon:
                    _weapon =  _component.DefaultMeleeWeapon;
                    break;
                case WeaponSelection.PhysicsProjectile:
                    _weapon = _component.DefaultPhysicsProjectileWeapon;
                    break;
                case WeaponSelection.Custom:
                    _weapon = WeaponToSelect.Value as Weapon;
                    break;
            }

            // Null when the chosen default is unset, or when the custom object is not a Weapon,
            // since the as cast then gives null.
            if (!_weapon)
            {
                Finish();
                return;
            }

            UpdateWeapon();

            if (!RevertOnExit.Value)
            {
                Finish();
            }
        }
        
        protected void UpdateWeapon()
        {
            _cachedWeaponHash = _component.ActiveWeapons[Slot.Value] != null ? _component.ActiveWeapons[Slot.Value].UniqueHash : default(int);
            // Equipping needs an occupied slot holding a different weapon. An empty slot, or a
            // weapon with the same hash, leaves the slot unchanged.
            if (_component.ActiveWeapons[Slot.Value] != null && _weapon.UniqueHash != _component.ActiveWeapons[Slot.Value].UniqueHash)
            {
                _component.EquipWeapon(_weapon, Slot.Value);               
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (RevertOnExit.Value)
            {
                // The previous weapon is looked up by its recorded hash through the reference
                // manager.
                _component.EquipWeapon(GGWPUNWeaponReferenceManager.GetWeaponObjectForHash(_cachedWeaponHash), Slot.Value);
            }
        }

        /// <summary>
        /// HideIf callback: returns true to hide WeaponToSelect when a default option is chosen,
        /// and ShowCustom stores the opposite.
        /// </summary>
        public bool IsCustomSelected()
        {
            ShowCustom = (WeaponSelection) DefaultWeapons.Value == WeaponSelection.Custom;
            return !ShowCustom;
        }
    }
}
