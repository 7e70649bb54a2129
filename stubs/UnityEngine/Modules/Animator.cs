// Stand-in for the Unity engine's Animator and animation assets (plain: parameters, layer weights and the
// played state are kept; no clip is evaluated and no state machine runs).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        AnimatePhysics = 1
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
    }

    public class AnimationClip : Object
    {
    }

    public class AnimationEvent
    {
        internal AnimatorStateInfo m_StateInfo;

        public AnimatorStateInfo animatorStateInfo { get { return m_StateInfo; } }
    }

    public class RuntimeAnimatorController : Object
    {
        // The clips the controller's states play and its layer count; nothing is loaded, so a new
        // controller has no clips and one layer.
        internal List<AnimationClip> clips = new List<AnimationClip>();
        internal int layers = 1;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly RuntimeAnimatorController _controller;
        private readonly Dictionary<AnimationClip, AnimationClip> _overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            _controller = controller;
            if (controller != null)
            {
                clips = controller.clips;
                layers = controller.layers;
            }
        }

        public int overridesCount
        {
            get { return clips.Count; }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip clip in clips)
            {
                AnimationClip value;
                _overrides.TryGetValue(clip, out value);
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, value));
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides)
            {
                if (pair.Key != null && clips.Contains(pair.Key))
                {
                    _overrides[pair.Key] = pair.Value;
                }
            }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;

        public int layerCount
        {
            get { return runtimeAnimatorController != null ? runtimeAnimatorController.layers : 0; }
        }

        // A CRC-32 of the name: the same number for the same name in every process.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return (int)~crc;
        }

        public void SetFloat(string name, float value)
        {
            _floats[StringToHash(name)] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            // A name that was never set reads 0 here with no message, where Unity logs that the
            // parameter does not exist.
            _floats.TryGetValue(StringToHash(name), out value);
            return value;
        }

        public void SetBool(string name, bool value)
        {
            _bools[StringToHash(name)] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            _bools.TryGetValue(StringToHash(name), out value);
            return value;
        }

        public void SetTrigger(string name)
        {
            // A trigger is kept as a bool that stays true and reads back through GetBool; in
            // Unity, a transition that uses the trigger resets it, but no transition runs in this
            // stub.
            _bools[StringToHash(name)] = true;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            _layerWeights[layerIndex] = weight;
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            int dot = stateName.LastIndexOf('.');
            string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
            SetState(layer, StringToHash(stateName), StringToHash(shortName), normalizedTime);
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // This one hash fills both fullPathHash and shortNameHash, while Unity reports the
            // state's own full-path and short-name hashes whichever of the two was passed.
            SetState(layer, stateNameHash, stateNameHash, normalizedTime);
        }

        private void SetState(int layer, int fullPathHash, int shortNameHash, float normalizedTime)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.m_FullPath = fullPathHash;
            info.m_Name = shortNameHash;
            info.m_NormalizedTime = normalizedTime;
            _states[layer < 0 ? 0 : layer] = info;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            _states.TryGetValue(layerIndex, out info);
            return info;
        }

        // No transition is ever running, so there is no next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }
    }
}
