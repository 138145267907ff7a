// Stand-in for the Spine runtime (Spine, Spine.Unity, Spine.Unity.Modules): skins as attachment
// tables keyed by slot and name, skeleton data that finds skins by name, and the Unity components
// that hold a skeleton. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spine
{
    public class Attachment
    {
        public string Name;
        public Attachment(string name) { Name = name; }
    }

    public struct AttachmentKeyTuple
    {
        public readonly int slotIndex;
        public readonly string name;
        public AttachmentKeyTuple(int slotIndex, string name) { this.slotIndex = slotIndex; this.name = name; }
    }

    public class Skin
    {
        public string Name { get; private set; }
        public Dictionary<AttachmentKeyTuple, Attachment> Attachments { get; } = new Dictionary<AttachmentKeyTuple, Attachment>();
        public Skin(string name) { Name = name; }
        public void AddAttachment(int slotIndex, string name, Attachment attachment) { Attachments[new AttachmentKeyTuple(slotIndex, name)] = attachment; }
    }

    public class SkeletonData
    {
        public List<Skin> Skins { get; } = new List<Skin>();
        public Skin FindSkin(string skinName) { return Skins.FirstOrDefault(s => s.Name == skinName); }
    }

    public class Skeleton
    {
        public Skin Skin { get; private set; }
        /// <summary>The attachment shown in each slot, as the setup pose puts them from the skin.</summary>
        public Dictionary<int, Attachment> SlotAttachments { get; } = new Dictionary<int, Attachment>();
        public void SetSkin(Skin newSkin) { Skin = newSkin; }

        public void SetSlotsToSetupPose()
        {
            SlotAttachments.Clear();
            if (Skin != null)
                foreach (var entry in Skin.Attachments) SlotAttachments[entry.Key.slotIndex] = entry.Value;
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public SkeletonData skeletonData = new SkeletonData();
        public SkeletonData GetSkeletonData(bool quiet) { return skeletonData; }
    }

    public class SkeletonMecanim : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Skeleton skeleton = new Skeleton();
        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
    }
}

namespace Spine.Unity.Modules
{
    public class SkeletonPartsRenderer : MonoBehaviour
    {
        public MeshRenderer MeshRenderer { get { return GetComponent<MeshRenderer>(); } }
    }
}
