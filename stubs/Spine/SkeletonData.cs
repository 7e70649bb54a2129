// Stand-in for the Spine runtime's SkeletonData (plain: no skeleton file can be loaded, so the data has
// no bones, no slots, no skins and no animations; the finders answer null).
namespace Spine
{
    public class SkeletonData
    {
        internal SkeletonData()
        {
        }

        public Skin FindSkin(string skinName)
        {
            return null;
        }
    }

    public class BoneData
    {
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public float Length { get; internal set; }
        public bool SkinRequired { get; internal set; }
    }

    public class SlotData
    {
        public string Name { get; internal set; }
        public string AttachmentName { get; internal set; }
    }
}
