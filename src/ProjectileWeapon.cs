/*
 * Base for weapons that fire spawned projectile objects. SetOwner records whether the prefab
 * carries a PhotonView and fills the local pool for prefabs without one. Each nozzle fire event
 * passes the direction through the CalculateDirection hook, may pull the spawn point back to the
 * sense position when the nozzle is obstructed, then calls SpawnDamageObject. That method either
 * network-instantiates on the local owner or takes a pooled object, then sets its layer, rotation
 * and owner. Subclasses override SpawnDamageObject and CalculateDirection.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Photon.Pun;

public class ProjectileWeapon : Weapon
{
    [Header("Projectile")]
    [Tooltip("This is a gameObject that has at least a hitbox component")]
    [FormerlySerializedAs("DamageObject")]
    public GameObject Projectile;
    /// <summary>
    /// Used only for prefabs without a PhotonView; SetOwner fills the pool with this many objects.
    /// </summary>
    public int PregenerationPoolSize = 20;
    
    [Header("Collision information")]
    public bool CanHitAllies = false;

    [SerializeField]
    protected bool _checkIfNozzleIsObstructed = true;
    [SerializeField, HideInInspectorIfNot("_checkIfNozzleIsObstructed"), BitMask(typeof(EntityTeam))]
    private EntityTeam _nozzleObstructedteamFilter = EntityTeam.ET_TEAM_0_Environment | EntityTeam.ET_TEAM_2_Enemies | EntityTeam.ET_TEAM_1_Players | EntityTeam.ET_TEAM_3;
    
    protected float OBSTRUCTED_CHECK_DISTANCE = 1.0f;
    
    /// <summary>
    /// Chooses between the network spawn and the pool in SpawnDamageObject.
    /// </summary>
    protected bool _spawnedProjectileIsNetworked;
    
    public override void SetOwner(CoreEntity owner, int slot)
    {
        base.SetOwner(owner, slot);

        if (Projectile)
        {
            _spawnedProjectileIsNetworked = Projectile.GetComponent<PhotonView>() != null;

            if (!_spawnedProjectileIsNetworked)
            {
                ProjectilePool.Pregenerate(this, PregenerationPoolSize);
            }
            
            // Alternate projectile
            var alternateCastAsProjectileWeapon = WAAAGHModeAlternateWeapon as ProjectileWeapon;
            // The alternate weapon's pool is filled with that weapon's own size whenever it is a
            // ProjectileWeapon.
            if (alternateCastAsProjectileWeapon)
            {
                ProjectilePool.Pregenerate(alternateCastAsProjectileWeapon, alternateCastAsProjectileWeapon.PregenerationPoolSize);
            }
        }
    }

    public override void HandlePerNozzleFireEvent(Vector2 dir, Vector2 pos, int slot, int nozzleIndex)
    {
        // Subclass direction changes such as spread apply before the obstruction check and the
        // spawn.
        dir = CalculateDirection(dir);
        
        if (_checkIfNozzleIsObstructed)
        {
            int mask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(Owner.EntityTeam);
            float dist = Vector2.Distance(Owner.AimingComponent.SensePosition, pos);
            // The ray ends at the spawn point and starts as far behind it as the sense position is
            // from it, covering the stretch between owner and nozzle.
            RaycastHit2D hit = Physics2D.Raycast(pos - dir * dist, dir, dist, mask);
            if (hit)
            {
                CoreEntity e = hit.collider ? hit.collider.GetComponentInParent<CoreEntity>() : null;
                if (e == null || Bitmask.CompareBitmask(e.EntityTeam, _nozzleObstructedteamFilter))
                {
                    // move it back
                    pos = Owner.AimingComponent.SensePosition;
                }
            }
        }
        
        SpawnDamageObject(pos, dir, nozzleIndex);
    }

    protected virtual void InitDamageObject(GameObject projectile)
    {
        if (CanHitAllies)
        {
            // With CanHitAllies, the projectile takes the environment team's projectile layer
            // instead of the owner's.
            projectile.layer = PhysicsDefines.GetTeamProjectileLayer(EntityTeam.ET_TEAM_0_Environment);
        }
        else
        {
            projectile.layer = PhysicsDefines.GetTeamProjectileLayer(Owner.EntityTeam);
        }
    }
    
    protected virtual GameObject SpawnDamageObject(Vector2 position, Vector2 dir, int nozzleIndex)
    {
        GameObject instantiated = null;
        
        // Assumes a unit direction, since Acos takes dir.x. Example: (0,-1) gives -90 degrees and
        // (-1,0) gives 180.
        var damageAngle = Mathf.Acos(dir.x) * Mathf.Rad2Deg * (dir.y < 0 ? -1 : 1);
        
        if (Projectile != null)
        {
            // For a non-local owner with a networked prefab neither branch runs, and null is
            // returned.
            if (_spawnedProjectileIsNetworked && Owner && Owner.IsLocal) // For networked projectiles, we need to let the owner spawn it and send it out to others
            {
                var data = EntitySubComponent.CreateInitDataProjectile(Owner.EntityTeam, Owner.Owner, false, -1, Owner);
			       
                instantiated = GGWPUNUtility.PUNInstantiate(
                    Projectile,
                    position,
                    Quaternion.Euler(0.0f, 0.0f, damageAngle), 0, data);
            }
            else if (!_spawnedProjectileIsNetworked)
            {
                // Pooled projectiles take the owner's team layer directly; InitDamageObject then
                // sets the final layer.
                instantiated = ProjectilePool.InstantiateProjectile(this, position, Quaternion.Euler(0, 0, damageAngle), PhysicsDefines.GetTeamProjectileLayer(Owner.EntityTeam), null);
                if (instantiated)
                {
                    // Overrides the layer passed to the pool with the final team layer.
                    InitDamageObject(instantiated);
                }
                
            }
        }

        if (instantiated)
        {
            if (dir.x < 0)
            {
                if (instantiated)
                {
                    instantiated.transform.localScale.Scale(new Vector3(-1, 1, 1));
                }
            }
            
            
            var projectileComponent = instantiated.GetComponent<ProjectileComponent>();
            if (projectileComponent)
            {
                // Only objects with a ProjectileComponent learn their owner and source weapon.
                projectileComponent.SetOwner(Owner, this);
            }
        }
        
        return instantiated;
    }
    
    protected virtual Vector2 CalculateDirection(Vector2 dir)
    {
        // Identity here; RangedWeapon overrides it to add spread.
        return dir;
    }
}
