/*
 * Base for networked pickups. Subclasses decide in DoOnEnterPlayer whether the entity takes the
 * pickup, and this class raises OnPickedUp, sets _pickedUp and removes the object. On entry a
 * local entity triggers destruction at once. An entity that stays in the trigger is retried on
 * each stay until one attempt succeeds. Once _pickedUp is set, LateUpdate stops any failed-effect
 * timer and calls DestroyPickup each frame until the object is gone.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using FMODUnity;

public abstract class Pickup : NetworkedEntityTrigger
{
    public float _PickupFailedDelay = 1.5f;

    public delegate void PickupEvent(CoreEntity interactor);
    public PickupEvent OnPickedUp;
    public GameObject PickupParent;

    public FXDescription FXOnPickup;
    public FXDescription FXOnPickupFailed;

    protected bool _pickedUp = false;
    protected bool _canPlayFailedFX = true;
    protected Coroutine _coroutine;

    protected abstract bool DoOnEnterPlayer(CoreEntity entity);

    protected override void TriggerEntered(CoreEntity entity)
    {
        if (entity == null)
        {
            return;
        }

        if (DoOnEnterPlayer(entity))
        {
            OnPickedUp?.Invoke(entity);
            _pickedUp = true;
            // Only the local entity's client destroys straight away; where the entity is not
            // local, LateUpdate does it because _pickedUp is now set.
            if (entity.IsLocal)
            {
                DestroyPickup();
            }
        }
    }

    /// <summary>
    /// Lets a player who was full on entry collect the pickup later while still inside, e.g. after
    /// spending ammo.
    /// </summary>
    protected override void TriggerStayed(CoreEntity entity)
    {
        if (_pickedUp)
        {
            return;
        }

        if (DoOnEnterPlayer(entity))
        {
            OnPickedUp?.Invoke(entity);
            _pickedUp = true;
        }
    }

    protected IEnumerator FailedTimer()
    {
        _canPlayFailedFX = false;
        yield return new WaitForSeconds(_PickupFailedDelay);
        _canPlayFailedFX = true;
    }

    void LateUpdate()
    {
        if (_pickedUp)
        {
            // Stopping the timer here means _canPlayFailedFX may remain false, which no longer
            // matters once the pickup is going.
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            DestroyPickup();
        }
    }

    protected virtual void DestroyPickup()
    {
        if (PickupParent)
        {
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
            // Without a parent, an RPC has every client destroy its own copy of this object.
            PhotonView.RPC("RPCLocalDestroy", RpcTarget.All);
        }
    }

    [PunRPC]
    protected void RPCLocalDestroy()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Forces editor settings so a pickup is always local-only and never requires all players
    /// inside.
    /// </summary>
    void OnValidate()
    {
        if (RequireAll)
        {
            RequireAll = false;
        }
        if (LocalOnly == false)
        {
            LocalOnly = true;
        }
    }
}
