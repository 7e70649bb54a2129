/*
 * Instantiates a particle prefab at a spawn object's pose or at a fixed position and rotation. It
 * stores the instance in OUTParticleEffect and optionally plays it. With DestroyOnFinish, the
 * action stays active, and OnExit can stop the instance and destroys it when the state is left.
 * Otherwise it finishes on entry, and OnExit still runs its stop and destroy checks.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    public class SpawnVFX : FsmStateAction
    {
        [CheckForComponent(typeof(ParticleSystem))]
        public GameObject ParticleEffectPrefab;        
        public FsmGameObject OUTParticleEffect;        

        [Header("Position")]
        public bool UseGameObjectForSpawnPos; 
        [HideIf("ShowGameObject")] public FsmVector2 SpawnPosition; 
        [HideIf("ShowGameObject")] public FsmQuaternion SpawnRotation; 
        [HideIf("DontShowGameObject")] public FsmGameObject SpawnPoint;
        
        [Header("Control")] 
        public FsmBool DestroyOnFinish = false;
        public FsmBool StopOnFinish = false;
        public FsmBool EmitOnStart = true;

        public override void OnEnter()
        {
            
            base.OnEnter(); 
            
            // The pose is resolved before the prefab check, and only x and y of the position are
            // used.
            Vector2 spawnpos = UseGameObjectForSpawnPos ? SpawnPoint.Value.transform.position : SpawnPosition.Value;
            Quaternion spawnrot = UseGameObjectForSpawnPos ? SpawnPoint.Value.transform.rotation : SpawnRotation.Value;
            
            // With no prefab, nothing is spawned and OUTParticleEffect keeps its old value.
            if (!ParticleEffectPrefab)
            {
                Finish();
                return;
            }
            
            OUTParticleEffect.Value = Object.Instantiate(ParticleEffectPrefab, spawnpos, spawnrot);
            
            if(EmitOnStart.Value)
                OUTParticleEffect.Value.GetComponent<ParticleSystem>().Play();

            // Staying unfinished ties the effect's lifetime to the state.
            if (!DestroyOnFinish.Value)
                Finish();
        }

        /// <summary>
        /// Both steps act on whatever object OUTParticleEffect holds when the state is left.
        /// </summary>
        public override void OnExit()
        {
            if(StopOnFinish.Value)
                OUTParticleEffect.Value.GetComponent<ParticleSystem>().Stop();
            
            if(DestroyOnFinish.Value)
                Object.Destroy(OUTParticleEffect.Value);
        }

        /// <summary>
        /// Used by HideIf; true hides the fixed position and rotation fields.
        /// </summary>
        public bool ShowGameObject()
        {
            return UseGameObjectForSpawnPos;
        }
        public bool DontShowGameObject()
        {
            return !UseGameObjectForSpawnPos;
        }

        


    }
}
