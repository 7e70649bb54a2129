using UnityEngine;

/// <summary> MonoBehaviour Representation of a UI Element that can link to a specific entity </summary>
public class OwnedEntityUI : MonoBehaviour, IOwnedEntityUI
{
    /// <summary> The owner of this UI Element </summary>
    public CoreEntity Owner { get; set; }

    /// <summary> Assigning this ownedEntityUI to some Entity </summary>
    public virtual void SetOwner(CoreEntity owner)
    {
        // Subclasses call this first so that Owner is set before they subscribe to the owner's
        // events.
        Owner = owner;
    }

    /// <summary> Removing owenership of this owned Entity </summary>
    public virtual void UnlinkOwner()
    {
        Owner = null;
    }
}
