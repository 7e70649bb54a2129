/*
 * One-time collectable that registers itself in the player profile when an entity enters it, and
 * stays hidden once registered. Awake destroys it if the profile already holds it. TriggerEntered
 * runs DoOnEnterPlayer, which subclasses extend, and then removes the pickup. It goes through the
 * network when the parent is an entity or has a PhotonView, and is destroyed locally otherwise.
 */
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public class CollectablePickup : EntityTrigger
{
    public GameObject PickupParent;
    public FXDescription OnPickupFX;

    [SerializeField] protected int _uniqueID = -1;

    public int UniqueID
    {
        get { return _uniqueID; }
    }

    // If the player has already picked up this item then don't show this
    protected virtual void Awake()
    {
        if (ProfileManager.HasCollectedPickup(this))
        {
            Destroy(gameObject);
        }
    }

    protected override void TriggerEntered(CoreEntity entity)
    {
        if (entity == null)
        {
            return;
        }

        // Effect and registration run before destruction, so transform is still valid for the
        // effect position.
        DoOnEnterPlayer(entity);
        DestroyPickup();
    }

    protected virtual void DestroyPickup()
    {
        if (PickupParent)
        {
            // A parent entity is destroyed through its own networked call, a plain networked
            // parent through Photon, anything else locally.
            if (PickupParent.GetComponent<CoreEntity>())
            {
                PickupParent.GetComponent<CoreEntity>()?.NetworkedDestroy();
            }
            else if (PickupParent.GetComponent<PhotonView>())
            {
                PhotonNetwork.Destroy(PickupParent.GetComponent<PhotonView>());
            }
            else
            {
                Destroy(PickupParent);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    protected virtual void DoOnEnterPlayer(CoreEntity entity)
    {
        if (OnPickupFX != null && OnPickupFX.HasContent())
        {
            OnPickupFX.SpawnFX(transform.position, transform.rotation);
        }
        ProfileManager.RegisterCollectedPickup(this);
    }
}
