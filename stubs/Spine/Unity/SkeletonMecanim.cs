// Stand-in for spine-unity's SkeletonMecanim (plain: each Update raises UpdateLocal, updates the world
// transforms of the bones and raises UpdateWorld, as after the Animator has been applied; the stand-in
// Animator plays no clips, so the translator applies none and OnClipApplied is never raised).
using System;

namespace Spine.Unity
{
    public class SkeletonMecanim : SkeletonRenderer, ISkeletonAnimation
    {
        [field: NonSerialized]
        public event UpdateBonesDelegate UpdateLocal;
        [field: NonSerialized]
        public event UpdateBonesDelegate UpdateWorld;

        [NonSerialized]
        private readonly MecanimTranslator _translator = new MecanimTranslator();

        public MecanimTranslator Translator
        {
            get { return _translator; }
        }

        private void Update()
        {
            UpdateLocal?.Invoke(this);
            Skeleton.UpdateWorldTransform();
            UpdateWorld?.Invoke(this);
        }

        public class MecanimTranslator
        {
            public delegate void OnClipAppliedDelegate(Animation clip, int layerIndex, float weight, float time, float lastTime, bool playsBackward);

            public event OnClipAppliedDelegate OnClipApplied;
        }
    }
}
