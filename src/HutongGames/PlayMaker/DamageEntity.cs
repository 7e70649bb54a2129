/*
 * Deals the configured damage to the entity's health component on entering the state, sends
 * SendEvent, then finishes.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory(ActionCategory.Math)]
    public class DamageEntity : AbstractEntityAction<HealthComponent>
    {
        [Tooltip("The damage you want to inflict")]
        public DamageDescription Damage;
        [Tooltip("The event to send when damage was dealt")]
        public FsmEvent SendEvent;
        
        protected override void OnValidatedEnter()
        {
            // The hit is made with a null second argument and zero vectors for the last two.
            Damage.Hit(_component, null, Vector2.zero, Vector2.zero);
            Fsm.Event(SendEvent);
            Finish();
        }
    }
}
