// Stand-in for spine-unity's SkeletonDataAsset (plain: no skeleton file can be read, so the data it gives
// is empty: no bones, no slots, no skins, no animations).
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        private SkeletonData _skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (_skeletonData == null)
            {
                _skeletonData = new SkeletonData();
            }
            return _skeletonData;
        }
    }
}
