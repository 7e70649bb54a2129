/*
 * Calls Play on the ParticleSystem of the given GameObject and finishes in the same call. If the
 * FsmGameObject, its value or the component is missing, it logs a warning and finishes without
 * playing. ParticleSystem.Play also starts child systems by default.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    public class StartVFX : FsmStateAction
    {
        public FsmGameObject ParticleEffect;

        public override void OnEnter()
        {
            
            base.OnEnter();

            ParticleSystem particles = null;

            if (ParticleEffect != null && ParticleEffect.Value != null)
            {
                particles = ParticleEffect.Value.GetComponent<ParticleSystem>();
            }

            if (!particles)
            {
                Debug.LogWarning("No particle system on " + ParticleEffect + ". Finishing action: StopVFX");
                Finish();
                return;
            }
            
            particles.Play();
            Finish();
        }
        
        

    }    
}
