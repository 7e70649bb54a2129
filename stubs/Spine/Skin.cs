// Stand-in for the Spine runtime's Skin (small working replacement: attachments keyed by slot index and
// name, and the bones the skin requires; AddSkin copies another skin's entries into this one).
using System.Collections.Generic;

namespace Spine
{
    public class Skin
    {
        private readonly Dictionary<KeyValuePair<int, string>, SkinEntry> _attachments = new Dictionary<KeyValuePair<int, string>, SkinEntry>();

        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public ICollection<SkinEntry> Attachments
        {
            get { return _attachments.Values; }
        }
        public ExposedList<BoneData> Bones { get; } = new ExposedList<BoneData>();

        public void AddSkin(Skin skin)
        {
            foreach (BoneData data in skin.Bones)
            {
                if (!Bones.Contains(data))
                {
                    Bones.Add(data);
                }
            }
            foreach (SkinEntry entry in skin.Attachments)
            {
                _attachments[new KeyValuePair<int, string>(entry.SlotIndex, entry.Name)] = entry;
            }
        }

        internal Attachment GetAttachment(int slotIndex, string name)
        {
            SkinEntry entry;
            return _attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out entry) ? entry.Attachment : null;
        }

        public struct SkinEntry
        {
            public int SlotIndex { get; }
            public string Name { get; }
            public Attachment Attachment { get; }
        }
    }
}
