// Stand-in for the Reorderable inspector list attribute (plain: an inspector-only marker, nothing to do without an editor).
using UnityEngine;

namespace SubjectNerd.Utilities
{
    public class ReorderableAttribute : PropertyAttribute
    {
    }
}
