// Stand-in for spine-unity's BoneFollower, PointFollower and BoundingBoxFollower (plain: each LateUpdate
// a follower moves its object to its bone or point attachment when the skeleton has it; with no skeleton
// data there is nothing to follow and no bounding box to turn into a collider).
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;

        [NonSerialized]
        private Bone _bone;

        public void Initialize()
        {
            _bone = skeletonRenderer != null && !string.IsNullOrEmpty(boneName) ? skeletonRenderer.Skeleton.FindBone(boneName) : null;
        }

        private void LateUpdate()
        {
            if (_bone != null && skeletonRenderer != null)
            {
                transform.position = _bone.GetWorldPosition(skeletonRenderer.transform);
            }
        }
    }

    public class PointFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string slotName;
        public string pointAttachmentName;

        [NonSerialized]
        private Bone _bone;
        [NonSerialized]
        private PointAttachment _point;

        public void Initialize()
        {
            _bone = null;
            _point = null;
            if (skeletonRenderer == null)
            {
                return;
            }
            Slot slot = skeletonRenderer.Skeleton.FindSlot(slotName);
            if (slot != null && slot.Attachment is PointAttachment point && point.Name == pointAttachmentName)
            {
                _bone = slot.Bone;
                _point = point;
            }
        }

        private void LateUpdate()
        {
            if (_point != null && skeletonRenderer != null)
            {
                transform.position = _point.GetWorldPosition(_bone, skeletonRenderer.transform);
            }
        }
    }

    public class BoundingBoxFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string slotName;
        public bool isTrigger;

        // Would make a collider for each bounding box the slot can show; there are none without data.
        public void Initialize(bool overwrite = false)
        {
        }
    }
}
