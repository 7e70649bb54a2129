/*
 * Keeps one particle projectile object per nozzle and reuses it across shots. SpawnDamageObject
 * only moves the existing object for the given nozzle. StartParticleSystem builds the set when the
 * list is empty and then plays it. Playing and stopping are driven either by the fire animation
 * callbacks or, when ListenToParticleStartStop is set, by the animation component's particle
 * events for this weapon slot. Unequipping or the owner's death stops the objects, attaches
 * ParticleAutoDestroy and empties the list, so the next start builds a fresh set.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/Weapons/ParticleWeapon")]
public class ParticleWeapon : ProjectileWeapon
{
    /// <summary>
    /// Indexed by nozzle: entry i is created under nozzle i of this weapon slot.
    /// </summary>
    protected List<ParticleProjectileComponent> _particleProjectileObjects = new List<ParticleProjectileComponent>();
    public float TrajectoryDrawLength = 25.0f;
    /// <summary>
    /// Reused buffer: CalculateTrajectory clears and refills it, so a list it returned changes on
    /// the next call.
    /// </summary>
    private List<Vector3> _trajectory = new List<Vector3>();
    
    [Header("Animation Events")]
    public bool ListenToParticleStartStop = false;

    protected override GameObject SpawnDamageObject(Vector2 position, Vector2 dir, int nozzleIndex)
    {
        // Returns null until StartParticleSystem has built the list, and also when the index is
        // past the nozzle count or that object has been destroyed.
        if (_particleProjectileObjects.Count > nozzleIndex && _particleProjectileObjects[nozzleIndex])
        {
            _particleProjectileObjects[nozzleIndex].transform.position = position;
            return _particleProjectileObjects[nozzleIndex].gameObject;
        }
            
        return null;
    }
    
    public override void EquipWeapon(int slot)
    {
        base.EquipWeapon(slot);
        // Added only when an owner exists and event mode is on; UnequipWeapon removes them under
        // the same condition.
        if (Owner && ListenToParticleStartStop)
        {
            Owner.AnimationComponent.OnAnimationParticleStart += OnStartParticleSystem;
            Owner.AnimationComponent.OnAnimationParticleStop += OnStopParticleSystem;
        }
    }

    public override void UnequipWeapon()
    {
        base.UnequipWeapon();
        if (Owner && ListenToParticleStartStop)
        {
            Owner.AnimationComponent.OnAnimationParticleStart -= OnStartParticleSystem;
            Owner.AnimationComponent.OnAnimationParticleStop -= OnStopParticleSystem;
        }
        
        // Runs even when no objects were built; the loop then does nothing and the list stays
        // empty.
        CleanUpParticles();
    }

    void OnStartParticleSystem(int weaponSlot)
    {
        // The events carry a slot number, so a weapon in another slot on the same owner ignores
        // them.
        if (WeaponSlot == weaponSlot)
        {
            StartParticleSystem();
        }
    }
    void OnStopParticleSystem(int weaponSlot)
    {
        if (WeaponSlot == weaponSlot)
        {
            StopParticleSysten();
        }
    }

    public override void FireAnimationStarted()
    {
        base.FireAnimationStarted();
        // The two modes exclude each other: in event mode the fire animation callbacks leave the
        // particles alone.
        if (!ListenToParticleStartStop)
        {
            StartParticleSystem();
        }
    }
    
    public override void FireAnimationFinished()
    {
        base.FireAnimationFinished();
        if (!ListenToParticleStartStop)
        {
            StopParticleSysten();
        }
    }
    
    protected void StartParticleSystem()
    {
        // Builds only when the list is empty, so each start after CleanUpParticles creates a new
        // set. If the prefab lacks a ParticleProjectileComponent, it logs and returns before
        // anything is played.
        if (_particleProjectileObjects.Count <= 0 && Projectile)
        {
            if (!Projectile.GetComponent<ParticleProjectileComponent>())
            {
                Debug.Log("Particle weapon " + name + " does not have a damage object with a particle projectile component");
                return;
            }
            
            // Death cleanup is hooked each time a new set is built.
            Owner.HealthComponent.OnDeathEvent += OnEntityDeath;

            for (int i = 0; i < Owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
            {
                // Each instance is a child of its nozzle transform, so it moves with the nozzle.
                // Its local position is the nozzle follower's OffsetPosition when one exists,
                // otherwise zero.
                ParticleProjectileComponent component = Instantiate(Projectile, Owner.AnimationComponent.GetNozzleTransform(WeaponSlot, i)).GetComponent<ParticleProjectileComponent>();
                component.transform.localPosition = Owner.AnimationComponent.GetNozzleFollower(WeaponSlot, i) ? Owner.AnimationComponent.GetNozzleFollower(WeaponSlot, i).OffsetPosition : Vector2.zero;
                component.SetOwner(Owner, this);
                _particleProjectileObjects.Add(component);
            }
        }
        
        foreach (var component in _particleProjectileObjects)
        {
            // Plays every entry, including objects that existed before this call.
            component?.Play();
        }
    }

    void OnEntityDeath(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // The death arguments are not used; any death of the owner triggers cleanup.
        CleanUpParticles();
    }
    
    void StopParticleSysten()
    {
        foreach (var component in _particleProjectileObjects)
        {
            component?.Stop();
        }
    }
    
    public override List<Vector3> CalculateTrajectory()
    {
        _trajectory.Clear();

        Vector2 from = Owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0);
        Vector2 dir = Owner.AnimationComponent.GetAimDirection(WeaponSlot, 0);
        Vector2 to = from + dir * TrajectoryDrawLength;
        
        RaycastHit2D hit;
        // The first ray covers the stretch behind the nozzle, as long as the distance from the
        // sense position to the nozzle; a hit there collapses both ends to the hit point. Example:
        // nozzle (2,0), sense (0,0), dir (1,0): the ray runs from (0,0) for 2 units, and if
        // nothing is hit, the second ray from (2,0) can only shorten the default end (27,0).
        float length = Vector2.Distance(Owner.AimingComponent.SensePosition, from);
        int mask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(Owner.EntityTeam);
        if (hit = Physics2D.Raycast(from - dir * length, dir, length, mask)) // we hit something
        {
            from = hit.point;
            to = hit.point;
        }
        // Not an else: after a first hit, this ray starts from that hit point.
        if (hit = Physics2D.Raycast(from, dir, TrajectoryDrawLength, mask))
        {
            to = hit.point;
        }

        // The preview is a straight line stored as start, midpoint and end.
        _trajectory.Add(from);
        _trajectory.Add((from + to) / 2.0f);
        _trajectory.Add(to);
        
        return _trajectory;
    }

    public void CleanUpParticles()
    {
        foreach (var component in _particleProjectileObjects)
        {
            // Destroyed entries are skipped, and the GetComponent check keeps a second
            // ParticleAutoDestroy off an object that already has one.
            if (component)
            {
                component.Stop();
                
                if (!component.GetComponent<ParticleAutoDestroy>())
                {
                    component.gameObject.AddComponent<ParticleAutoDestroy>();
                }
            }
        }
        // Dropping the references makes the next StartParticleSystem build new objects rather than
        // replay the stopped ones.
        _particleProjectileObjects.Clear();
    }
}
