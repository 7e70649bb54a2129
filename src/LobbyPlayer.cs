/*
 * Stores the ZENMERENPlayer that owns a lobby entry and, on each SetOwner call, notifies
 * OwnerAssignedEvent listeners before calling UpdateLobbyName.
 */
using UnityEngine;

public class LobbyPlayer : MonoBehaviour
{
    public delegate void OnOwnerAssigned(ZENMERENPlayer owner);
    public OnOwnerAssigned OwnerAssignedEvent;
    public ZENMERENPlayer Owner { get; private set; }

    public void SetOwner(ZENMERENPlayer owner)
    {
        Owner = owner;
        OwnerAssignedEvent?.Invoke(Owner);

        UpdateLobbyName();
    }

    public void UpdateLobbyName()
    {
    }
}
