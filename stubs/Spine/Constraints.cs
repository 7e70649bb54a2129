// Stand-in for the Spine runtime's constraints (plain: they keep their mix values; with no skeleton data
// a skeleton has none).
namespace Spine
{
    public class IkConstraint
    {
        public float Mix { get; set; }
    }

    public class TransformConstraint
    {
        public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
        public Bone Target { get; internal set; }
        public float MixRotate { get; set; }
        public float MixX { get; set; }
        public float MixY { get; set; }
        public float MixScaleX { get; set; }
        public float MixScaleY { get; set; }
        public float MixShearY { get; set; }
    }

    public class PathConstraint
    {
        public float MixRotate { get; set; }
        public float MixX { get; set; }
        public float MixY { get; set; }
    }
}
