// Stand-in for PlayMaker's EaseFsmAction (HutongGames.PlayMaker.Actions): over `time` seconds it eases
// each of fromFloats toward toFloats into resultFloats (linearly, on the engine's frame time) and sets
// finishAction when done; the actions built on it apply the results, then Finish and send finishEvent.
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    public abstract class EaseFsmAction : FsmStateAction
    {
        public FsmFloat time = 1f;

        public FsmEvent finishEvent;

        protected float[] fromFloats = new float[0];
        protected float[] toFloats = new float[0];
        protected float[] resultFloats = new float[0];
        protected bool finishAction;

        private float _runningTime;

        public override void OnEnter()
        {
            _runningTime = 0f;
            finishAction = false;
        }

        public override void OnUpdate()
        {
            if (finishAction)
            {
                return;
            }
            _runningTime += Time.deltaTime;
            float duration = time.Value;
            float percentage = duration > 0f ? Mathf.Clamp01(_runningTime / duration) : 1f;
            for (int i = 0; i < resultFloats.Length && i < fromFloats.Length && i < toFloats.Length; i++)
            {
                resultFloats[i] = fromFloats[i] + (toFloats[i] - fromFloats[i]) * percentage;
            }
            if (percentage >= 1f)
            {
                finishAction = true;
            }
        }
    }
}
