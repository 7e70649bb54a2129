// Stand-in for the Spine runtime's attachments (plain: with no skeleton data no attachment exists; a
// point attachment places a point and a rotation relative to its bone).
using UnityEngine;

namespace Spine
{
    public abstract class Attachment
    {
        internal Attachment(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PointAttachment : Attachment
    {
        internal float X, Y, Rotation;

        internal PointAttachment(string name) : base(name)
        {
        }

        public Vector3 GetWorldPosition(Bone bone, Transform transform)
        {
            float x = bone.A * X + bone.B * Y + bone.WorldX;
            float y = bone.C * X + bone.D * Y + bone.WorldY;
            return transform.TransformPoint(new Vector3(x, y, 0f));
        }

        public float ComputeWorldRotation(Bone bone)
        {
            float rad = Rotation * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            return Mathf.Atan2(cos * bone.C + sin * bone.D, cos * bone.A + sin * bone.B) * Mathf.Rad2Deg;
        }
    }
}
