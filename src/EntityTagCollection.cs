using UnityEngine;

/// <summary>
/// The asset that lists the entity tags, loaded through ManagerReferences.
/// </summary>
[CreateAssetMenu(fileName = "EntityTagCollection", menuName = "Custom/EntityTagCollection asset")]
public class EntityTagCollection : ScriptableObject
{
}
