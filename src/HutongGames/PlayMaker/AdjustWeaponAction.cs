/*
 * Adds the configured WeaponModifier to one weapon slot of the target's WeaponManagerComponent, or
 * removes it when DoRemoveModifier is set.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.GameLogic)]
    public class AdjustWeaponAction : AbstractEntityAction<WeaponManagerComponent>
    {
        [HideInInspector]
        [Tooltip("The modifier we will apply to the weapon")]
        public WeaponModifier Modifier = new WeaponModifier();

        public FsmInt WeaponSlot = 0;

        [Tooltip("If true, it will remove the weapon mod instead of adding it")]
        public FsmBool DoRemoveModifier = false;
        protected override void OnValidatedEnter()
        {
            // Only the master client changes weapons; other clients return here without calling
            // Finish.
            if (!GGWPUNRoomManager.IsMasterClient)
            {
                return;
            }
            if (DoRemoveModifier.Value)
            {
                _component.RemoveWeaponModifier(Modifier, WeaponSlot.Value);
            }
            else
            {
                _component.AddWeaponModifier(Modifier, WeaponSlot.Value);
            }
            Finish();
        }
    }
}
