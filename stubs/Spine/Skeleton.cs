// Stand-in for the Spine runtime's Skeleton (plain: with no skeleton data loaded it has no bones, no
// slots and no constraints; the finders answer null or -1 and the root bone is null). It keeps the skin,
// the flip scale and the colour it is given.
using UnityEngine;

namespace Spine
{
    public class Skeleton
    {
        private Color _color = Color.white;

        internal Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }
        public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public ExposedList<IkConstraint> IkConstraints { get; } = new ExposedList<IkConstraint>();
        public ExposedList<TransformConstraint> TransformConstraints { get; } = new ExposedList<TransformConstraint>();
        public ExposedList<PathConstraint> PathConstraints { get; } = new ExposedList<PathConstraint>();
        public Skin Skin { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;

        public Bone RootBone
        {
            get { return Bones.Count == 0 ? null : Bones.Items[0]; }
        }

        public Bone FindBone(string boneName)
        {
            int index = FindBoneIndex(boneName);
            return index < 0 ? null : Bones.Items[index];
        }

        public int FindBoneIndex(string boneName)
        {
            return Bones.FindIndex(bone => bone.Data.Name == boneName);
        }

        public Slot FindSlot(string slotName)
        {
            int index = FindSlotIndex(slotName);
            return index < 0 ? null : Slots.Items[index];
        }

        public int FindSlotIndex(string slotName)
        {
            return Slots.FindIndex(slot => slot.Data.Name == slotName);
        }

        // A skin the data does not hold is ignored.
        public void SetSkin(string skinName)
        {
            Skin skin = Data.FindSkin(skinName);
            if (skin != null)
            {
                Skin = skin;
            }
        }

        public void SetSlotsToSetupPose()
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                Slot slot = Slots.Items[i];
                string attachmentName = slot.Data.AttachmentName;
                slot.Attachment = attachmentName == null || Skin == null ? null : Skin.GetAttachment(i, attachmentName);
            }
        }

        internal void UpdateWorldTransform()
        {
            foreach (Bone bone in Bones)
            {
                bone.UpdateWorldTransform();
            }
        }

        public Color GetColor()
        {
            return _color;
        }

        public void SetColor(Color color)
        {
            _color = color;
        }
    }
}
