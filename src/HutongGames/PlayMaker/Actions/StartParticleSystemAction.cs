/*
 * Starts the particle system on a target object when the state is entered, unless it is already
 * playing, then finishes. The target is resolved and its ParticleSystem looked up again on every
 * entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public class StartParticleSystemAction : FsmStateAction
    {
        [Tooltip("The particle system")]
        [CheckForComponent(typeof(ParticleSystem))]
        public FsmOwnerDefault gameObject;

        private ParticleSystem cachedProxy;
        
        void GetProxyComponent()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);
            // Cleared first so a missing target leaves no component from an earlier entry.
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

            // Without a ParticleSystem no call is made, but the action still finishes.
            if (cachedProxy && !cachedProxy.isPlaying)
            {
                cachedProxy.Play();
            }
            
            Finish();
        }
    }
}
