using Photon.Pun;
using UnityEngine;

/// <summary>
/// A networked projectile whose impacts and destruction are decided by the owning client and
/// mirrored to all others over RPCs.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class NetworkedProjectileComponent : ProjectileComponent, IImplementResetting
{
    [HideInInspector]
    public PhotonView PhotonView;

    protected CoreEntity _coreEntity;

    protected override void Awake()
    {
        base.Awake();
        
        PhotonView = GetComponent<PhotonView>();
        _coreEntity = GetComponent<CoreEntity>();

        // Only the owning client subscribes, so the destroy event fires once here; other clients
        // raise it from OnDestroy instead.
        if (_coreEntity && PhotonView.IsMine)
        {
            _coreEntity.OnEntityDestroy += OnEntityDestroyed;
            // Slot 4 of the instantiation data carries the owner entity; shorter arrays leave
            // Owner unset until SetOwner arrives.
            if (PhotonView.InstantiationData != null && PhotonView.InstantiationData.Length > 4)
            {
                Owner = (CoreEntity)PhotonView.InstantiationData[4];
                _coreEntity.gameObject.layer = gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(Owner.EntityTeam);
            }
        }
    }

    private void OnEntityDestroyed(CoreEntity coreEntity)
    {
        OnProjectileDestroy?.Invoke(this);
    }

    /// <summary>
    /// NetworkedProjectiles are coreEntities too, so we need to set it's team to the owners team
    /// also set the layer accordingly
    /// </summary>
    /// <param name="owningEntity"></param>
    /// <param name="source"></param>
    public override void SetOwner(CoreEntity owningEntity, Weapon source) 
    {
        if (_coreEntity && owningEntity)
        {
            _coreEntity.ChangeTeam(owningEntity.EntityTeam);
            // Projectiles that can hit allies use the environment team's layer so they collide
            // with every team.
            if (source as ProjectileWeapon)
            {
                if ((source as ProjectileWeapon).CanHitAllies)
                {
                    _coreEntity.gameObject.layer = gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(EntityTeam.ET_TEAM_0_Environment);
                }
                else
                {
                    _coreEntity.gameObject.layer = gameObject.layer = PhysicsDefines.GetTeamProjectileLayer(owningEntity.EntityTeam);
                }
            }
        }

        // Sent to all clients, including this one, so every client resolves the owner and its
        // weapon locally from the slot index.
        PhotonView.RPC("RPCSetOwner", RpcTarget.All, owningEntity, source.WeaponSlot);    
    }

    public override void DoOnImpact(HealthComponentProxy hitProxy, ProjectileComponent impactSource, Vector2 impactPos, Vector2 impactNormal, int layer, FXSurface fxSurface)
    {
        // Non-owning clients never report impacts themselves; they only replay what the owner
        // sends, which avoids duplicate hits.
        if (layer == PhysicsDefines.WaterLayer || !PhotonView.IsMine)
            return;

        if (fxSurface is NetworkedFXSurface)
        {
            // A networked surface is converted to a plain FXSurface before sending, so the RPC
            // carries that type rather than the subclass.
            PhotonView.RPC("RPCDoOnImpact", RpcTarget.All, hitProxy, impactPos, impactNormal, layer, new FXSurface(fxSurface));

            return;
        }

        PhotonView.RPC("RPCDoOnImpact", RpcTarget.All, hitProxy, impactPos, impactNormal, layer, fxSurface);
    }

    /// <summary>
    /// overridden to make it networked
    /// </summary>
    public override void DestroyProjectile()
    {
        // we want to destroy if we are the owner
        if (PhotonView.IsMine)
        {
            // detach children
            foreach (var child in ChildrenToDetachOnDestroy)
            {
                // Children are detached before the networked destroy so they outlive the
                // projectile.
                DetachChild(child);
            }

            // we need to use the entity for destroying because it's the one 
            // with valid PhotonView.ViewID
            if (GetComponent<CoreEntity>())
                GetComponent<CoreEntity>().NetworkedDestroy();
            else
            {
                // Without a CoreEntity nothing else raises the destroy event, so it is raised here
                // before the network destroy.
                OnProjectileDestroy?.Invoke(this);

                PhotonNetwork.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// needed to fire the OnDestroy event, when another client despawns this object
    /// </summary>
    protected void OnDestroy()
    {
        // Skipped during level loads, so scene teardown does not trigger destroy handlers such as
        // explosions.
        if (!PhotonView.IsMine && !GGWPUNLevelLoadManager.LoadingLevel)
        {
            OnProjectileDestroy?.Invoke(this);
        }
		
		if (_coreEntity)
		{
			_coreEntity.OnEntityDestroy -= OnEntityDestroyed;
		}
    }

    #region RPCs

    [PunRPC]
    protected virtual void RPCDoOnImpact(HealthComponentProxy hitProxy, Vector2 impactPos, Vector2 impactNormal, int layer, FXSurface fxSurface)
    {
        // call the implementation that was overridden
        DoOnImpact_internal(hitProxy, this, impactPos, impactNormal, layer, fxSurface);
    }

    /// <summary>
    /// in Case of a PVP game it is possible that the enemies own the projectiles we send to them
    /// because the WeaponManager looks for a PUN Projectile that got spawned locally by the player
    /// to find the owner entity. We need the owner locally 
    /// </summary>
    /// <param name="owner"></param>
    [PunRPC]
    protected virtual void RPCSetOwner(CoreEntity owner, int slot)
    {
        // Resolves the weapon from the owner's active weapon in the given slot; with no owner or
        // weapon manager the source is null.
        base.SetOwner(owner, owner && owner.WeaponManagerComponent ? owner.WeaponManagerComponent.GetActiveWeapon(slot) : null);
    }

    #endregion

    #region Pool methods

    public void ResetForReuse()
    {
    }

    /// <summary>
    /// Re-subscribes when a pooled instance is reused, because Awake does not run again.
    /// </summary>
    public void ForceAwake()
    {
        if (_coreEntity && PhotonView.IsMine)
		{
			_coreEntity.OnEntityDestroy += OnEntityDestroyed;
		}
    }

    public void ForceStart()
    {
        
    }
    #endregion
}
