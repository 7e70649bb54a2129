// Stand-in for spine-unity's SkeletonGraphic (plain: draws nothing in the UI; it holds the skeleton made
// from its data asset, empty without one, and an AnimationState advanced each Update by Time.deltaTime).
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonGraphic : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized]
        private Skeleton _skeleton;

        [NonSerialized]
        private readonly AnimationState _animationState = new AnimationState();

        public AnimationState AnimationState
        {
            get { return _animationState; }
        }

        public Skeleton Skeleton
        {
            get
            {
                if (_skeleton == null)
                {
                    _skeleton = new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : new SkeletonData());
                }
                return _skeleton;
            }
        }

        private void Update()
        {
            AnimationState.Update(Time.deltaTime);
        }

        // Would rebuild and draw the mesh; there is nothing to draw.
        public void LateUpdate()
        {
        }
    }
}
