// Stand-in for spine-unity's AnimationTools timeline helpers (plain: with no skeleton data an animation
// has no timelines, so the finders answer null and an evaluation moves nothing).
using UnityEngine;

namespace Spine.Unity.AnimationTools
{
    public static class TimelineExtensions
    {
        public static TranslateTimeline FindTranslateTimelineForBone(this Animation animation, int boneIndex)
        {
            return null;
        }

        public static TransformConstraintTimeline FindTransformConstraintTimeline(this Animation animation, int transformConstraintIndex)
        {
            return null;
        }

        public static Vector2 Evaluate(this TranslateTimeline timeline, float time)
        {
            return Vector2.zero;
        }

        public static Vector2 Evaluate(this TransformConstraintTimeline timeline, float time, TransformConstraint transformConstraint)
        {
            return Vector2.zero;
        }
    }
}
