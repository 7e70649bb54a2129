/*
 * Calls Stop on the ParticleSystem of the given GameObject and finishes in the same call; it can
 * also destroy that GameObject. A missing object or component logs a warning and finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    public class StopVFX : FsmStateAction
    {
        public FsmGameObject ParticleEffect;
        
        public FsmBool DestroyEffect = false;

        public override void OnEnter()
        {
            
            base.OnEnter();

            // A null ParticleEffect value is treated as having no particle system.
            var particles = ParticleEffect.Value ? ParticleEffect.Value.GetComponent<ParticleSystem>() : null;

            if (!particles)
            {
                Debug.LogWarning("No particle system on " + ParticleEffect + ". Finishing action: StopVFX");
                Finish();
                return;
            }
            
            // By default, Stop halts emission and lets existing particles live out their lifetime.
            particles.Stop();

            // Object.Destroy removes the whole GameObject at the end of the frame, so any
            // particles still alive after Stop disappear with it.
            if (DestroyEffect.Value)
            {
                Object.Destroy(ParticleEffect.Value);
            }
            
            Finish();
        }
    }    
}
