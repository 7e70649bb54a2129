/*
 * Drives a beam weapon that chains damage from the owner's nozzle through up to MaxConnections
 * entities. SetOwner ties the projectile's life to the weapon: each OnFire rebuilds the chain and
 * damages it, and both stopping fire and the owner's destruction tear it down. UpdateTargets
 * builds the chain greedily through GetClosestEntity. Each new link is the nearest unchained,
 * living, tesla-targetable entity whose team key does not match the owner's team, lies within
 * range of the previous link, and has no impassable geometry in between. The list goes to all
 * clients by RPC, and Update redraws the line renderer from it every frame.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ChainedProjectileComponent : NetworkedProjectileComponent
{
    [Header("Chaining settings")]
    public int MaxConnections = 5;
    public float MaxDistanceBetweenConnections = 3.0f;

    [Header("Damage description")]
    public DamageDescription Damage = new DamageDescription();
    
    /// <summary>
    /// Holds the chain in order from the nozzle outward. The owner rebuilds it in UpdateTargets,
    /// and every client replaces it in RPCUpdateVisuals.
    /// </summary>
    protected List<CoreEntity> _chainedEntities = new List<CoreEntity>();
    /// <summary>
    /// Reused buffer for RaycastNonAlloc; hits beyond 32 are dropped.
    /// </summary>
    protected RaycastHit2D[] _raycastHitBuffer = new RaycastHit2D[32];

    protected LineRenderer _lineChain;
    protected CoreEntity _tmpEntity;

    protected override void Awake()
    {
        base.Awake();
        _lineChain = GetComponent<LineRenderer>();
    }

    public override void SetOwner(CoreEntity owningEntity, Weapon source)
    {
        // Owner and slot go to all clients so each one parents the beam to the same nozzle. The
        // event subscriptions below are made only on the calling client.
        PhotonView.RPC(nameof(RPCSetOwner), RpcTarget.All, owningEntity, source.WeaponSlot);
        source.OnFire += DealDamage;
        source.OnStopFiring += DestroyProjectile;
        owningEntity.OnEntityDestroy += DestroyProjectile;
    }

    [PunRPC]
    protected override void RPCSetOwner(CoreEntity owner, int slot)
    {
        base.RPCSetOwner(owner, slot);
        if (Owner && Owner.AnimationComponent)
        {
            var nozzle = Owner.AnimationComponent.GetNozzleTransform(slot, 0);
            if (nozzle)
            {
                transform.SetParent(nozzle);
            }
            var attach = Owner.AnimationComponent.GetNozzleFollower(slot, 0);
            if (attach)
            {
                transform.localPosition = attach.OffsetPosition;
            }
            else
            {
                transform.localPosition = Vector3.zero;
            }
        }
    }

    protected virtual void DealDamage(int slot)
    {
        UpdateTargets();
        PhotonView.RPC(nameof(RPCUpdateVisuals), RpcTarget.All, _chainedEntities.ToArray(), slot);
        var currentPosition = (Vector2)transform.position;
        // Each entity is pushed along the direction from the previous link, starting at the beam's
        // own position. For a chain A then B, A is pushed along beam→A and B along A→B.
        foreach (var entity in _chainedEntities)
        {
            Damage.Hit(entity, Owner, (entity.PivotPosition - currentPosition).normalized, Vector2.zero
            );
            currentPosition = entity.PivotPosition;
        }
    }
    protected virtual void UpdateTargets()
    {
        _chainedEntities.Clear();
        for (var i = 0; i < MaxConnections; i++)
        {
            _tmpEntity = GetClosestEntity();
            if (_tmpEntity != null)
            {
                _chainedEntities.Add(_tmpEntity);
            }
            else
            {
                break;
            }
        }
    }

    protected void Update()
    {
        UpdateLightningChainRenderer();
    }

    private void UpdateLightningChainRenderer()
    {
        // One point for the beam origin plus one per link. A destroyed link skips SetPosition, so
        // its point stays where it last was.
        _lineChain.positionCount = _chainedEntities.Count + 1;
        _lineChain.SetPosition(0, transform.position);
        for (var i = 1; i < _chainedEntities.Count + 1; i++)
        {
            if (_chainedEntities[i - 1])
            {
                _lineChain.SetPosition(i, _chainedEntities[i - 1].PivotPosition);
            }
        }
    }
    [PunRPC]
    protected virtual void RPCUpdateVisuals(CoreEntity[] entities, int slot)
    {
        _chainedEntities = new List<CoreEntity>(entities);
        UpdateLightningChainRenderer();
        foreach (var entity in _chainedEntities)
        {
            if (entity)
            {
                _onHitEffect?.SpawnFX(entity.PivotPosition, Quaternion.identity, null);
            }
        }
    }

    private CoreEntity GetClosestEntity()
    {
        // Comparing squared distances avoids square roots. With the default range of 3, the
        // threshold starts at 9 and shrinks to the best candidate found so far.
        var closestSqrDistance = MaxDistanceBetweenConnections * MaxDistanceBetweenConnections;
        CoreEntity closestEntity = null;
        foreach (var kvp in CoreEntity.All)
        {
            if (kvp.Key.CompareBitmask(Owner.EntityTeam))
            {
                continue;
            }
            foreach (var entity in kvp.Value)
            {
                if (_chainedEntities.Contains(entity))
                {
                    continue;
                }
                if (!entity.HasHealthComponent)
                {
                    continue;
                }
                if (entity.HealthComponent.CurrentHealth <= 0)
                {
                    continue;
                }
                if (entity.HealthComponent.TargetableByPlayerTesla == false)
                {
                    continue;
                }

                // The first link is measured from the nozzle. Later links are measured from the
                // last chained entity's sense position, or from its transform when it has no
                // aiming component.
                Vector2 startPosition = Owner.AnimationComponent.GetNozzlePosition(Source.WeaponSlot, 0);
                if(_chainedEntities.Count > 0)
                {
                    startPosition = _chainedEntities[_chainedEntities.Count - 1].HasAimingComponent  
                        ? _chainedEntities[_chainedEntities.Count - 1].AimingComponent.SensePosition 
                        : (Vector2)_chainedEntities[_chainedEntities.Count - 1].transform.position;
                }
                var displacement = entity.PivotPosition - startPosition;
                if (displacement.sqrMagnitude < closestSqrDistance)
                {
                    // Clearing is needed because Any below scans the whole buffer, not just
                    // totalHits. Without it, stale hits from an earlier cast would block a
                    // candidate.
                    System.Array.Clear(_raycastHitBuffer, 0, _raycastHitBuffer.Length);
                    var totalHits = Physics2D.RaycastNonAlloc(
                        startPosition,
                        displacement.normalized,
                        _raycastHitBuffer,
                        displacement.magnitude,
                        PhysicsDefines.ImpassableLayerOnlyMask
                        );
                    for(var i = 0; i < totalHits; i++)
                    {
                        DebugDrawer.DrawCross(_raycastHitBuffer[i].point, 1, new Color(0.5f, 0.5f, 1f, 1f), 0f);
                    }
                    // Hits at distance 0, such as a ray that starts inside a collider, do not
                    // block the link.
                    if (!_raycastHitBuffer.Any(hit => hit.collider && hit.distance > 0))
                    {
                        closestSqrDistance = displacement.sqrMagnitude;
                        closestEntity = entity;
                    }
                }
            }
        }
        return closestEntity;
    }

    /// <summary>
    /// The parameterless override does nothing. Teardown runs through the int overload, which
    /// unsubscribes from the weapon and owner and lets only the owning client destroy the networked
    /// object.
    /// </summary>
    public override void DestroyProjectile()
    {
    }

    /// <summary>
    /// Adapter matching the signature of the owner's OnEntityDestroy.
    /// </summary>
    public void DestroyProjectile(CoreEntity entity)
    {
        DestroyProjectile(0);
    }
    public void DestroyProjectile(int slot)
    {
        Source.OnFire -= DealDamage;
        Source.OnStopFiring -= DestroyProjectile;
        Owner.OnEntityDestroy -= DestroyProjectile;
        if (PhotonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
}
