/*
 * Plays an FMOD event repeatedly, waiting a random delay between MinDelay and MaxDelay before each
 * play. OnEnter checks its inputs and builds the FXDescription. It also caches the position and
 * rotation once and picks the first delay. OnUpdate accumulates time while no valid instance
 * handle is held, plays when the delay is reached, then rolls a new delay. Setting Stop ends the
 * loop and stops any current instance immediately.
 */
using FMODUnity;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    public class PlaySFXAtInterval : FsmStateAction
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
        public FsmBool Stop = false;
        public FsmFloat MinDelay = 0.1f;
        public FsmFloat MaxDelay = 1f;

        protected FMOD.Studio.EventInstance _eventInstance;
        protected FMODUnity.EventReference _SFXReference;
        protected FXDescription _createdFXDesc; 
        /// <summary>
        /// Not cleared in OnEnter, so time accumulated in an earlier entry counts toward the first
        /// delay.
        /// </summary>
        private float _passedTime;
        private float _timeToPlayAt;
        /// <summary>
        /// The pose is cached at entry; later movement of SpawnPoint changes only the parent
        /// transform passed to SpawnSFX.
        /// </summary>
        private Vector2 _position;
        private Quaternion _rotation;

        public override void OnEnter()
        {
            base.OnEnter(); 
            if (UseGameObjectForSpawnPos && SpawnPoint.Value == null)
            {
                Debug.LogWarning("No Valid SpawnPoint in Play SFX ");
                Finish();
                return;
            }

            if (SFX == null)
            {
                Debug.LogWarning("No Valid SFX in Play SFX ");
                Finish();
                return;
            }
            
            // Random.Range with floats can return either bound. Example: MinDelay 0.1 and MaxDelay
            // 1 might give 0.4, about 24 frames at 60 fps.
            _timeToPlayAt = Random.Range(MinDelay.Value, MaxDelay.Value);
            _SFXReference = RuntimeManager.PathToEventReference(SFX);
            
            _createdFXDesc = new FXDescription();
            _createdFXDesc.SFXSettings = SFXSettings;
            _createdFXDesc.SFXReference = _SFXReference;

            _createdFXDesc.FXScreenShakePower = FXScreenShakePower;
            _createdFXDesc.FXScreenShakeDuration = FXScreenShakeDuration;
            _createdFXDesc.FXScreenShakeFadeIn = FXScreenShakeFadeIn;
            _createdFXDesc.FXScreenShakeFadeOut = FXScreenShakeFadeOut;

            _position = UseGameObjectForSpawnPos ? SpawnPoint.Value.transform.position : SpawnPosition.Value;
            _rotation = UseGameObjectForSpawnPos ? SpawnPoint.Value.transform.rotation : SpawnRotation.Value;
            // Plays at once on entry only if enough time already carried over.
            if (_passedTime >= _timeToPlayAt)
            {
                _eventInstance = _createdFXDesc.SpawnSFX(_position, _rotation, Vector2.one, UseGameObjectForSpawnPos ? SpawnPoint.Value.transform : null);
            }

            // If Stop is already true on entry, the action ends right after setup.
            if (Stop.Value)
            {
                Finish();
            }
        }



        public override void OnUpdate()
        {
            base.OnUpdate();

            // Stop is checked every frame, so it can be set from a variable to end the loop and
            // cut the current sound at once.
            if (Stop.Value)
            {
                if (_eventInstance.isValid())
                {
                    _eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                    _eventInstance.release();
                    _eventInstance.clearHandle();
                }
                Finish();
                return;
            }
            
            // The timer pauses while the stored handle is valid.
            if(!_eventInstance.isValid()) 
                _passedTime += Time.deltaTime;

            // After each play, the timer resets and a fresh random delay is picked, so the gaps
            // vary.
            if (_passedTime >= _timeToPlayAt)
            {
                _eventInstance = _createdFXDesc.SpawnSFX(_position, _rotation, Vector2.one, UseGameObjectForSpawnPos ? SpawnPoint.Value.transform : null);

                _timeToPlayAt = Random.Range(MinDelay.Value, MaxDelay.Value);
                _passedTime = 0f;
            }

        }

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
