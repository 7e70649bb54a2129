/*
 * Plays an FMOD event once on state entry, and can act as a toggle for looping sounds. It first
 * resolves where to play: a spawn GameObject, which can fall back to the owner, or a fixed
 * position and rotation. It then builds an FXDescription from the sound and screen-shake settings
 * and calls SpawnSFX, keeping the returned instance. When Loop and StopOnSecond are set and the
 * kept instance is still valid, the next entry stops it instead of playing again.
 */
using FMODUnity;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    public class PlaySFX : FsmStateAction
    {
        [Header("Sound")]
        [EventRef(MigrateTo = "SFXReference")]
        public string SFX;
        public AudioSettings SFXSettings = new AudioSettings();
        
        [Header("Screenshake")] 
        public float FXScreenShakePower = 0f; 
        public float FXScreenShakeDuration = 0.5f; 
        public float FXScreenShakeFadeIn = 0.1f; 
        public float FXScreenShakeFadeOut = 0.1f; 

        [Header("Information")] 
        public bool UseGameObjectForSpawnPos; 
        [HideIf("ShowGameObject")] public FsmVector2 SpawnPosition; 
        [HideIf("ShowGameObject")] public FsmQuaternion SpawnRotation; 
        [HideIf("DontShowGameObject")] public FsmGameObject SpawnPoint;
        public FsmBool Loop = false;
        public FsmBool StopOnSecond;
        
        [Tooltip("Event sent if the scene was loaded")] 
        public FsmEvent StopLoopEvent;

        protected FMOD.Studio.EventInstance _eventInstance;
        protected FMODUnity.EventReference SFXReference;
        protected FXDescription _createdFXDesc;
        public bool UseOwnerForSpawnPos;

        public override void OnEnter()
        {
            base.OnEnter(); 
            // A missing spawn object is filled with the owner only when UseOwnerForSpawnPos is
            // set. Otherwise the action warns and ends without sound.
            if (UseGameObjectForSpawnPos && SpawnPoint.Value == null)
            {
                if(UseOwnerForSpawnPos)
                {
                    // Stored in the FsmGameObject, so later entries find SpawnPoint already set
                    // and skip this branch.
                    SpawnPoint.Value = Owner;
                }
                else
                {
                    Debug.LogWarning("No Valid SpawnPoint in Play SFX ");
                    Finish();
                    return;

                }
            } else if (UseOwnerForSpawnPos)
            {
                SpawnPosition.Value = Owner.transform.position;
                SpawnRotation.Value = Owner.transform.rotation;
            }

            if (SFX == null)
            {
                Debug.LogWarning("No Valid SFX in Play SFX ");
                Finish();
                return;
            }

            // The second entry with a live looping instance stops it immediately, frees the
            // handle, sends StopLoopEvent and plays nothing.
            if (_eventInstance.isValid() && StopOnSecond.Value && Loop.Value)
            {
                _eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                _eventInstance.release();
                _eventInstance.clearHandle();
                Fsm.Event(StopLoopEvent);
                Finish();
                return;
            }
            
                // The path string is converted into an FMOD EventReference on every play.
                SFXReference = RuntimeManager.PathToEventReference(SFX);

                _createdFXDesc = new FXDescription();
                _createdFXDesc.SFXSettings = SFXSettings;
                _createdFXDesc.SFXReference = SFXReference;

                _createdFXDesc.FXScreenShakePower = FXScreenShakePower;
                _createdFXDesc.FXScreenShakeDuration = FXScreenShakeDuration;
                _createdFXDesc.FXScreenShakeFadeIn = FXScreenShakeFadeIn;
                _createdFXDesc.FXScreenShakeFadeOut = FXScreenShakeFadeOut;
                
                _createdFXDesc.Loop = Loop.Value;

                // Only x and y of the spawn object's position are kept. When a spawn object is
                // used, its transform is also passed as the last argument.
                Vector2 fxPos = UseGameObjectForSpawnPos ? SpawnPoint.Value.transform.position : SpawnPosition.Value;
                Quaternion fxRot = UseGameObjectForSpawnPos ? SpawnPoint.Value.transform.rotation : SpawnRotation.Value;
                // The instance is stored so a later entry can detect and stop a looping sound.
                _eventInstance = _createdFXDesc.SpawnSFX(fxPos, fxRot, Vector2.one, UseGameObjectForSpawnPos ? SpawnPoint.Value.transform : null);
        
                Finish();
        }
        
        /// <summary>
        /// Used by the HideIf attributes; true hides SpawnPosition and SpawnRotation in the
        /// inspector.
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
