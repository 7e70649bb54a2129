// Stand-in for spine-unity's inspector attributes (plain: inspector-only markers naming skeleton parts).
using UnityEngine;

namespace Spine.Unity
{
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public bool fallbackToTextField = false;
    }

    public class SpineBone : SpineAttributeBase
    {
        /// <summary>
        /// startsWith is dropped here, whereas spine-unity keeps it on the attribute as an
        /// inspector name filter.
        /// </summary>
        public SpineBone(string startsWith = "", string dataField = "")
        {
            this.dataField = dataField;
        }
    }

    public class SpineSlot : SpineAttributeBase
    {
        /// <summary>
        /// containsBoundingBoxes and includeNone are ignored too.
        /// </summary>
        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true)
        {
            this.dataField = dataField;
        }
    }

    public class SpineSkin : SpineAttributeBase
    {
        public bool defaultAsEmptyString = false;

        public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false, bool defaultAsEmptyString = false)
        {
            this.dataField = dataField;
            this.fallbackToTextField = fallbackToTextField;
            this.defaultAsEmptyString = defaultAsEmptyString;
        }
    }
}
