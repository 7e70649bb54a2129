/*
 * Gives a weapon to the entity that interacts with or picks up this object, optionally carrying
 * over a partly used clip, then removes the object. On the authority side, StartAuthority calls
 * Init directly or, for a turret, waits until nobody controls it. Init sends RPCInit through the
 * base class RPC helper. RPCInit subscribes PassInformation to the interactable and Pickup events.
 * Taking control of the turret deactivates interaction and removes those subscriptions again.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Photon.Pun;

public class WeaponPickup : ZENMERENNetworkBehaviour
{
    [SerializeField]
    protected Weapon        _weapon;
    [SerializeField]
    protected bool          _initFromStart;
    public FXDescription OnPickupFX;

    public GameObject LinkedVisual;

    protected int _ammoLeft;
    private InteractableComponent   _interactable   = null;
    private TurretWeaponComponent   _turretWeaponComponent = null;

    protected override void StartAuthority()
    {
        base.StartAuthority();
        if (_initFromStart)
        {
            _turretWeaponComponent = GetComponent<TurretWeaponComponent>();
            _interactable = GetComponent<InteractableComponent>();
            if (_turretWeaponComponent)
            {
                _turretWeaponComponent.OnReleased += TurretReleased;
                _turretWeaponComponent.OnControl += TurretControlled;

                // A turret nobody holds at start is handled as if just released.
                if (_turretWeaponComponent.CurrentClaim == null)
                {
                    TurretReleased(null);
                }
            }
            else
            {
                // -1 keeps the full clip, because only positive counts adjust ammo in
                // PassInformation.
                Init(-1);
            }
        }
    }

    private void TurretReleased(CoreEntity entity)
    {
        if (_interactable)
        {
            _interactable.Active = true;
        }
        Init(-1);
    }

    private void TurretControlled(CoreEntity entity)
    {
        if (_interactable)
        {
            _interactable.Active = false;
            _interactable.InteractionCompleteEvent -= PassInformation;
        }

        Pickup p = GetComponent<Pickup>();
        if (p)
        {
            p.OnPickedUp -= PassInformation;
        }
    }

    public void Init(int ammoLeft)
    {
        RPC("RPCInit", ammoLeft);
    }

    [PunRPC]
    protected void RPCInit(int ammoLeft)
    {
        // A count of 0 means an empty weapon, so there is nothing to hand over and the object is
        // removed.
        if (ammoLeft == 0)
        {
            Destroy(gameObject);
            return;
        }

        _ammoLeft = ammoLeft;

        // Fetched here too, because StartAuthority only caches it when _initFromStart is set.
        _interactable = GetComponent<InteractableComponent>();
        if (_interactable)
        {
            // Each release adds these subscriptions and each TurretControlled call removes one of
            // each.
            _interactable.InteractionCompleteEvent += PassInformation;
        }

        Pickup p = GetComponent<Pickup>();
        if (p)
        {
            p.OnPickedUp += PassInformation;
        }
    }

    public void PassInformation(CoreEntity interactor)
    {
        if (interactor == null || interactor.WeaponManagerComponent == null || _weapon == null)
        {
            return;
        }

        // Only the interactor's own client equips; every client still applies the ammo change and
        // effect.
        if (interactor.IsLocal)
        {
            interactor.WeaponManagerComponent.EquipWeapon(_weapon);
        }

        if (_ammoLeft > 0)
        {
            // Removes the spent rounds: a clip size of 10 with 4 left changes the clip by -6 on
            // the active weapon in the default slot.
            interactor.WeaponManagerComponent.GetActiveWeapon(WeaponManagerComponent.DEFAULT_WEAPON_SLOT).ChangeAmmoInClip(-(_weapon.ClipSize - _ammoLeft));
        }

        if (OnPickupFX != null && OnPickupFX.HasContent())
        {
            OnPickupFX.SpawnFX(transform.position, transform.rotation);
        }

        CoreEntity coreEntity = GetComponent<CoreEntity>();
        if (coreEntity)
        {
            // Networked destruction is issued only from the local side; a pickup without an entity
            // is destroyed on each client directly.
            if (IsLocal == true)
            {
                coreEntity.NetworkedDestroy();
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
