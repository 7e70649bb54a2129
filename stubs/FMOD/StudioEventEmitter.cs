// Stand-in for the FMOD sound library's Unity StudioEventEmitter component (plain: plays no sound;
// it owns one instance of its event and keeps the parameters set on it).
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>The object events on which an emitter can play or stop its event.</summary>
    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;

        /// <summary>The object event on which the emitter plays its event.</summary>
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;

        /// <summary>The object event on which the emitter stops its event.</summary>
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;

        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private EventInstance _instance;

        public EventInstance EventInstance => _instance;

        protected virtual void Start()
        {
            HandleGameEvent(EmitterGameEvent.ObjectStart);
        }

        protected virtual void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
            if (_instance.isValid())
            {
                _instance.stop(STOP_MODE.IMMEDIATE);
                _instance.release();
            }
        }

        protected virtual void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (gameEvent == EmitterGameEvent.None)
            {
                return;
            }

            if (PlayEvent == gameEvent)
            {
                Play();
            }

            if (StopEvent == gameEvent)
            {
                Stop();
            }
        }

        /// <summary>Starts the event, creating its instance first when there is none.</summary>
        public void Play()
        {
            if (EventReference.IsNull)
            {
                return;
            }

            if (!_instance.isValid())
            {
                _instance = RuntimeManager.CreateInstance(EventReference);
                foreach (KeyValuePair<string, float> parameter in _parameters)
                {
                    _instance.setParameterByName(parameter.Key, parameter.Value);
                }

                _instance.set3DAttributes(transform.To3DAttributes());
                RuntimeManager.AttachInstanceToGameObject(_instance, transform, GetComponent<Rigidbody2D>());
            }

            _instance.start();
        }

        /// <summary>Stops the event and releases its instance.</summary>
        public void Stop()
        {
            if (_instance.isValid())
            {
                _instance.stop(STOP_MODE.ALLOWFADEOUT);
                _instance.release();
            }

            _instance = new EventInstance();
        }

        /// <summary>Keeps the value for later plays and sets it on the playing instance.</summary>
        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            _parameters[name] = value;
            if (_instance.isValid())
            {
                _instance.setParameterByName(name, value, ignoreseekspeed);
            }
        }
    }
}
