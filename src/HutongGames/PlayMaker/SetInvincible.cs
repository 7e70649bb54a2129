/*
 * Applies the Invincible flag to the HealthComponent on validated entry, then either finishes at
 * once or, with RevertOnExit, stays active and sets the opposite value on exit.
 */
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [ActionCategory("Health Component")]
    public class SetInvincible : AbstractEntityAction<HealthComponent>
    {
        public FsmBool Invincible = false;
        public bool RevertOnExit;
        
        protected override void OnValidatedEnter()
        {
            _component.SetInvincibility(Invincible.Value);
            if (!RevertOnExit)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (RevertOnExit)
            {
                // Sets the inverse of Invincible, not the value held before entry.
                _component.SetInvincibility(!Invincible.Value);
            }
        }
    }
}
