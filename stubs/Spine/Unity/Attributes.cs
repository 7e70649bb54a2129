// Stand-in for spine-unity's inspector attributes (plain: inspector-only markers naming skeleton parts).
using UnityEngine;

namespace Spine.Unity
{
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public string startsWith = "";
        public bool includeNone = true;
        public bool fallbackToTextField = false;
    }

    public class SpineBone : SpineAttributeBase
    {
        public SpineBone(string startsWith = "", string dataField = "")
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
        }
    }

    public class SpineSlot : SpineAttributeBase
    {
        public bool containsBoundingBoxes = false;

        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.containsBoundingBoxes = containsBoundingBoxes;
            this.includeNone = includeNone;
        }
    }

    public class SpineSkin : SpineAttributeBase
    {
        public bool defaultAsEmptyString = false;

        public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false, bool defaultAsEmptyString = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
            this.defaultAsEmptyString = defaultAsEmptyString;
        }
    }
}
