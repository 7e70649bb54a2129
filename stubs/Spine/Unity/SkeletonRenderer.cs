// Stand-in for spine-unity's SkeletonRenderer (plain: builds no mesh and draws nothing; it holds the
// skeleton made from its data asset, empty without one).
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized]
        private Skeleton _skeleton;

        public Skeleton skeleton
        {
            get { return Skeleton; }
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

        // Would rebuild and draw the mesh; there is nothing to draw.
        public virtual void LateUpdate()
        {
        }
    }
}
