/*
 * Restores the entity's shield by its maximum shield health or by a set amount, then finishes.
 * IsToFull backs the HideIf attribute, so the amount field is hidden in the inspector while ToFull
 * is on.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class RestoreEnergyShieldAction : AbstractEntityAction<HealthComponent>
    {
        public FsmBool ToFull;

        [HideIf("IsToFull")] public FsmFloat AmountToRestore;

        protected bool IsToFull()
        {
            return ToFull.Value;
        }
        
        protected override void OnValidatedEnter()
        {
            if (ToFull.Value)
            {
                _component.RegenerateShield(_component.MaxShieldHealth);
            }
            else
            {
                _component.RegenerateShield(AmountToRestore.Value);
            }
            
            Finish();
        }
    }
}
