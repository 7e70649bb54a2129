// Stand-in for the Spine runtime's Animation and the timelines the game reads (plain: with no skeleton
// data an animation has no timelines, and the duration it was made with, 0 when none is known).
namespace Spine
{
    public class Animation
    {
        internal Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; }
    }

    public class TranslateTimeline
    {
        internal TranslateTimeline()
        {
        }
    }

    public class TransformConstraintTimeline
    {
        internal TransformConstraintTimeline()
        {
        }
    }
}
