/*
 * Marker PropertyAttribute with no members, used only to tag serialized fields.
 */
using UnityEngine;

public class MecanimLayerAttribute : PropertyAttribute
{
}
