// Stand-in for the Spine runtime's Slot (plain: the slot's bone and the attachment it shows). With no
// skeleton data no slot exists.
namespace Spine
{
    public class Slot
    {
        internal Slot(SlotData data, Bone bone)
        {
            Data = data;
            Bone = bone;
        }

        public SlotData Data { get; }
        public Bone Bone { get; }
        public Attachment Attachment { get; set; }
    }
}
