// Stand-in for the Spine runtime's Bone (small working replacement: local position, rotation and scale,
// composed with the parent into a world transform in skeleton space). With no skeleton data no bone
// exists, so the game only ever meets null bones.
using UnityEngine;

namespace Spine
{
    public class Bone
    {
        // World transform in skeleton space: a b / c d is the 2x2 matrix, (WorldX, WorldY) the origin.
        internal float A = 1f, B, C, D = 1f, WorldX, WorldY;

        internal Bone(BoneData data, Bone parent)
        {
            Data = data;
            Parent = parent;
            if (parent != null)
            {
                parent.Children.Add(this);
            }
        }

        public BoneData Data { get; }
        public Bone Parent { get; }
        public ExposedList<Bone> Children { get; } = new ExposedList<Bone>();
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;

        public void UpdateWorldTransform()
        {
            float rad = Rotation * Mathf.Deg2Rad;
            float la = Mathf.Cos(rad) * ScaleX, lb = -Mathf.Sin(rad) * ScaleY;
            float lc = Mathf.Sin(rad) * ScaleX, ld = Mathf.Cos(rad) * ScaleY;
            if (Parent == null)
            {
                A = la;
                B = lb;
                C = lc;
                D = ld;
                WorldX = X;
                WorldY = Y;
                return;
            }
            Parent.UpdateWorldTransform();
            WorldX = Parent.A * X + Parent.B * Y + Parent.WorldX;
            WorldY = Parent.C * X + Parent.D * Y + Parent.WorldY;
            A = Parent.A * la + Parent.B * lc;
            B = Parent.A * lb + Parent.B * ld;
            C = Parent.C * la + Parent.D * lc;
            D = Parent.C * lb + Parent.D * ld;
        }

        // Skeleton-space point to the bone's local space, for the local position that puts the bone there.
        public void SetPositionSkeletonSpace(Vector2 skeletonSpacePosition)
        {
            if (Parent == null)
            {
                X = skeletonSpacePosition.x;
                Y = skeletonSpacePosition.y;
                return;
            }
            float det = Parent.A * Parent.D - Parent.B * Parent.C;
            float dx = skeletonSpacePosition.x - Parent.WorldX, dy = skeletonSpacePosition.y - Parent.WorldY;
            X = (dx * Parent.D - dy * Parent.B) / det;
            Y = (dy * Parent.A - dx * Parent.C) / det;
        }

        public Vector3 GetWorldPosition(Transform transform)
        {
            return transform.TransformPoint(new Vector3(WorldX, WorldY, 0f));
        }
    }
}
