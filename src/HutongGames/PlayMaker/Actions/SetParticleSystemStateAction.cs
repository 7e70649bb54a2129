/*
 * Brings a target particle system into the play state given by a bool when the state is entered.
 * It resolves the target object, looks up its ParticleSystem and calls Play or Stop only when the
 * current state differs from the wanted one, then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public class SetParticleSystemStateAction : FsmStateAction
    {
        [Tooltip("The particle system")]
        [CheckForComponent(typeof(ParticleSystem))]
        public FsmOwnerDefault gameObject;
        public FsmBool ParticleSystemActive;

        private ParticleSystem cachedProxy;
        
        void GetProxyComponent()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            // The cache is cleared before each lookup, so a failed lookup on a later entry leaves
            // no component from an earlier one.
            cachedProxy = null;
            
            if (go != null)
            {
                cachedProxy = go.GetComponent<ParticleSystem>();
            }
            else
            {
                var owner = Fsm.Owner;
                Debug.LogError("No owner found for " + owner.name, owner);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            GetProxyComponent();

            // With no particle system found, the action returns here without calling Finish.
            if (!cachedProxy)
            {
                return;
            }
            
            if (ParticleSystemActive.Value && !cachedProxy.isPlaying)
            {
                cachedProxy.Play();
            }

            if (!ParticleSystemActive.Value && cachedProxy.isPlaying)
            {
                cachedProxy.Stop();
            }
            
            Finish();
        }
    }
}
