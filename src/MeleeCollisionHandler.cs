/*
 * Turns a melee weapon's animation-driven swings into hits. It binds to the MeleeWeapon in the
 * owner's WeaponSlot and keeps one MeleeCollisionProxy per collider slot of that weapon. A swing
 * runs MeleeSwingStart, then trigger callbacks or a Fire pass, then MeleeSwingEnd, and contacts
 * count only while _swinging is set and the weapon reports IsFiring. Each contact goes through
 * HandleImpactVisuals for knockback and FX, then a raycast check, then HandleDamage, and per-swing
 * sets keep a body or entity from being handled twice.
 */
using Photon.Pun;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class MeleeCollisionHandler : MonoBehaviour
{
    /// <summary>
    /// Picks which OnSwitchWeapons event is subscribed and which swaps are accepted.
    /// </summary>
    public int WeaponSlot;

    private CoreEntity _owner;

    private MeleeWeapon ActiveMeleeWeapon;

    /// <summary>
    /// Every handler instance shares these buffers, so their contents hold only until the next
    /// query. Fire iterates _hitBuffer while HandleImpactVisuals refills Hit_Cache, and keeping
    /// them separate stops that nested cast from overwriting the contacts being walked.
    /// </summary>
    private static RaycastHit2D[] Hit_Cache = new RaycastHit2D[32];
    private static Collider2D[] _hitBuffer = new Collider2D[32];

    /// <summary>
    /// Entities already damaged this swing; HandleDamage skips them and MeleeSwingEnd hands the set
    /// to the explosion.
    /// </summary>
    private HashSet<CoreEntity> _hitDuringSwing = new HashSet<CoreEntity>();
    /// <summary>
    /// Lets a multi-collider body or ragdoll get knockback and FX once per swing rather than once
    /// per collider.
    /// </summary>
    private HashSet<Transform> _hitRagdollRootsDuringSwing = new HashSet<Transform>();
    private HashSet<Rigidbody2D> _hitRigidbodiesDuringSwing = new HashSet<Rigidbody2D>();

    private EventInstance _hitLoopEffect;

    private bool _swinging = false;
    private bool init = false;

    //Editor only, try to find a gameobject that's the owner on load
    private void OnValidate()
    {
        if (!_owner)
        {
            _owner = gameObject.GetComponentInParent<CoreEntity>();
        }
    }

    private List<MeleeCollisionProxy> _collisionProxies = new List<MeleeCollisionProxy>();

    private void OnEnable()
    {
        Init();
    }


    /// <summary>
    /// The init flag makes this run once, so re-enabling or ForceInit never subscribes twice. A
    /// melee weapon already in the slot is bound at once, because the swap event only reports later
    /// changes.
    /// </summary>
    private void Init()
    {
        if(init)
        {
            return;
        }

        init = true;
        _owner = gameObject.GetComponentInParent<CoreEntity>(true);

        if (_owner && _owner.HasWeaponManagerComponent)
        {
            if (_owner.WeaponManagerComponent.GetActiveWeapon(WeaponSlot) is MeleeWeapon)
            {
                OnWeaponSwap(null, _owner.WeaponManagerComponent.GetActiveWeapon(WeaponSlot), WeaponSlot);
            }
            _owner.WeaponManagerComponent.OnSwitchWeapons[WeaponSlot] += OnWeaponSwap;
        }
    }

    public void ForceInit()
    {
        Init();
    }
    /// <summary>
    /// With DoSwingStartOnFireStarted off, the start FX spawns here at each proxy; with it on,
    /// MeleeWeapon.SwingPrepare spawns it at the nozzles instead.
    /// </summary>
    private void MeleeSwingStart(int slot)
    {
        _hitDuringSwing.Clear();
        _hitRigidbodiesDuringSwing.Clear();
        _hitRagdollRootsDuringSwing.Clear();
        _swinging = true;

        if(!ActiveMeleeWeapon.DoSwingStartOnFireStarted)
        {
            foreach (MeleeCollisionProxy proxy in _collisionProxies)
            {
                ActiveMeleeWeapon.SwingStartFX?.SpawnFX(proxy.transform.position, proxy.transform.rotation);
            }
        }

    }

    private void MeleeSwingEnd(int slot)
    {
        foreach (MeleeCollisionProxy proxy in _collisionProxies)
        {
            if (ActiveMeleeWeapon.ExplodeOnMeleeEnd)
            {
                // Nozzle 0 is used when ExplodeOnNozzle is set and the slot has a nozzle, else the
                // proxy. Then the offset is added: proxy (2,1) with offset (0.5,0) gives (2.5,1).
                // Two collider slots give two explosions.
                Vector3 explosionPos = ActiveMeleeWeapon.ExplodeOnNozzle && _owner.AnimationComponent.GetNozzleCount(ActiveMeleeWeapon.WeaponSlot) > 0 ? _owner.AnimationComponent.GetNozzlePosition(ActiveMeleeWeapon.WeaponSlot, 0) : proxy.transform.position;
                explosionPos.x += ActiveMeleeWeapon.ExplosionOffset.x;
                explosionPos.y += ActiveMeleeWeapon.ExplosionOffset.y;

                // The hash is stamped before each explosion, which is handed the same per-swing
                // set.
                ActiveMeleeWeapon.ExplosionOnMeleeEnd.Damage.DamageWeaponHash = ActiveMeleeWeapon.UniqueHash;
                ActiveMeleeWeapon.ExplosionOnMeleeEnd.Explode(explosionPos, proxy.transform.up, _owner, ref _hitDuringSwing);
            }


            ActiveMeleeWeapon.SwingStopFX?.SpawnFX(proxy.transform.position, proxy.transform.rotation);
        }

        _swinging = false;
    }

    /// <summary>
    /// Clears the per-swing sets, opens the gate, feeds every current contact of every proxy
    /// through OnCollideWithObject, then closes the gate, leaving _swinging false on return.
    /// </summary>
    private void Fire(int slot)
    {
        _hitDuringSwing.Clear();
        _hitRigidbodiesDuringSwing.Clear();
        _hitRagdollRootsDuringSwing.Clear();
        _swinging = true;

        foreach (MeleeCollisionProxy proxy in _collisionProxies)
        {
            // At most 32 colliders fit the shared buffer; further contacts are dropped.
            int count = proxy.GetHits(_hitBuffer);

            for (int i = 0; i < count; i++)
            {
                OnCollideWithObject(_hitBuffer[i], proxy.Rgbd2D, proxy.ActiveMeleeWeaponKnockbackForce);
            }
        }

        _swinging = false;
    }

    public void OnCollideWithObject(Collider2D collider, Rigidbody2D rgbd2D, float force)
    {
        // Also rejects contacts with the owner's own entity.
        if (_owner == null || !ActiveMeleeWeapon || !ActiveMeleeWeapon.IsFiring || !_swinging || _owner == collider.GetComponentInParent<CoreEntity>())
        {
            return;
        }

        Vector2 impactPos = HandleImpactVisuals(collider, rgbd2D, force);
        // Damage follows only if a ray from the sense position toward the impact point meets a
        // collider on the owner team's projectile mask; otherwise the contact yields just the
        // visuals and knockback already applied.
        LayerMask layermask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(_owner.EntityTeam);

        float distToImpact = Vector2.Distance(_owner.AimingComponent.SensePosition, impactPos);
        RaycastHit2D hit = Physics2D.Raycast(_owner.AimingComponent.SensePosition, impactPos - _owner.AimingComponent.SensePosition, distToImpact, layermask);

        if (!hit)
        {
            return;
        }

        HandleDamage(collider, impactPos);
    }

    /// <summary>
    /// Returns the contact point, or Vector2.zero when nothing was applied. Bodies already pushed
    /// this swing, directly or through a RagdollRoot ancestor, are skipped.
    /// </summary>
    private Vector2 HandleImpactVisuals(Collider2D other, Rigidbody2D rgbd2D, float force)
    {
        Transform parent = other.transform.GetParentWithName("RagdollRoot");

        if (!rgbd2D || !other.attachedRigidbody || _hitRigidbodiesDuringSwing.Contains(other.attachedRigidbody) || _hitRagdollRootsDuringSwing.Contains(parent))
        {
            return Vector2.zero;
        }
       

        // A zero-direction cast gathers the proxy's current overlaps; the loop finds the entry on
        // the touched body for a point and normal.
        int hits = rgbd2D.Cast(Vector2.zero, Hit_Cache);

        bool isNotImpassableCollider = false;
        Vector2 point = Vector2.zero;

        // Kinematic bodies without a HealthComponentProxy skip the search, so they are marked hit
        // but get no force, FX or point.
        if (!other.attachedRigidbody.isKinematic || other.GetComponent<HealthComponentProxy>())
        {
            for (int i = 0; i < hits; i++)
            {
                if (Hit_Cache[i].rigidbody == other.attachedRigidbody)
                {
                    LayerMask layermask = PhysicsDefines.GetTeamProjectileLayerCollisionMask(_owner.EntityTeam);
                    float distToImpact = Vector2.Distance(_owner.AimingComponent.SensePosition, Hit_Cache[i].point);
                    RaycastHit2D hit = Physics2D.Raycast(_owner.AimingComponent.SensePosition, Hit_Cache[i].point - _owner.AimingComponent.SensePosition, distToImpact, layermask);
                    // A blocker on another layer aborts before the body is recorded, so it can
                    // still be hit later in the swing.
                    if (hit && hit.transform.gameObject.layer != other.gameObject.layer)
                    {
                        return Vector2.zero;
                    }


                    // FX plays when no instance exists or FMOD reports the current one virtual, so
                    // impacts don't stack over an audible loop.
                    bool isVirtual = true;
                    if (_hitLoopEffect.isValid())
                        _hitLoopEffect.isVirtual(out isVirtual);

                    if (isVirtual)
                        PlayImpactFX(i);

                    if (other.GetComponent<HealthComponentProxy>() || other.GetComponent<EnvironmentDestructable>())
                    {
                        FXSurface.PlayImpact(other.GetComponent<FXSurface>(), Hit_Cache[i].point, Hit_Cache[i].normal, FXImpactProjectileType.Force, FXImpactType.NormalImpact);
                    }

                    point = Hit_Cache[i].point;
                    isNotImpassableCollider = true;
                    break;

                }
            }
        }

        // Recorded even without a point, so a rejected body isn't searched again this swing.
        if (parent)
        {
            _hitRagdollRootsDuringSwing.Add(parent);
        }

        _hitRigidbodiesDuringSwing.Add(other.attachedRigidbody);

        if (!isNotImpassableCollider)
        {
            return Vector2.zero;
        }

        // Vertical part is scaled by gravity scale: force 10 along (0.6,0.8) with gravityScale 2
        // gives (6,16); gravityScale 0 gives (6,0).
        Vector2 forceVector = force * (point - _owner.AimingComponent.SensePosition).normalized;
        forceVector.y *= other.attachedRigidbody.gravityScale;

        if (!other.attachedRigidbody.isKinematic)
        {
            // Scaling by mass makes the velocity change independent of mass: force 10 gives a
            // light and a heavy body the same kick.
            other.attachedRigidbody.AddForceAtPosition(forceVector * other.attachedRigidbody.mass, point, ForceMode2D.Impulse);
        }


        if (other.GetComponent<EnvironmentDestructable>())
        {
            other.GetComponent<EnvironmentDestructable>().TryDestroy(forceVector);
        }

        return point;
    }

    /// <summary>
    /// Prefers ImpactFX, keeping its instance for the checks above; otherwise a one-shot fallback
    /// event tagged with ImpactType via Label_Melee_Type, placed at the contact and released right
    /// after start so FMOD frees it when done.
    /// </summary>
    private void PlayImpactFX(int hitIndex)
    {
        if(ActiveMeleeWeapon.ImpactFX != null && ActiveMeleeWeapon.ImpactFX.HasContent())
        {
            ActiveMeleeWeapon.ImpactFX?.SpawnFX(Hit_Cache[hitIndex].point, Quaternion.LookRotation(Vector3.forward, Hit_Cache[hitIndex].normal), out _hitLoopEffect);
            return;
        }

        if (ActiveMeleeWeapon.ImpactType >= 0)
        {
            EventReference impactSoundEvent = FXSurfaceLibrary.GetFallbackMeleeImpactEventRef();
            if (AudioManager.IsValidEvent(impactSoundEvent))
            {
                EventInstance instance = RuntimeManager.CreateInstance(impactSoundEvent);
                if (instance.isValid())
                {
                    instance.setParameterByName("Label_Melee_Type", (float)ActiveMeleeWeapon.ImpactType);
                    instance.set3DAttributes(RuntimeUtils.To3DAttributes(Hit_Cache[hitIndex].point));
                    instance.start();
                    instance.release();
                }
            }
        }
    }

    /// <summary>
    /// Called on OnStopWantToFire and proxy trigger exits; spawns the stop FX only while an
    /// instance from PlayImpactFX is valid.
    /// </summary>
    private void StopLoopingHitEffect(int slot)
    {
        if(_hitLoopEffect.isValid())
        {
            ActiveMeleeWeapon.ImpactStopFX?.SpawnFX(transform.position);
        }
    }

    /// <summary>
    /// Hits each entity once per swing, never the owner's, aimed from the sense position toward
    /// AutoAimPosition.
    /// </summary>
    private void HandleDamage(Collider2D other, Vector2 impactposition)
    {
        if (_owner == null || !ActiveMeleeWeapon || !ActiveMeleeWeapon.IsFiring)
        {
            return;
        }

        HealthComponentProxy proxy = other.GetComponent<HealthComponentProxy>();

        if (proxy && proxy.HealthComponent.CoreEntity != _owner && !_hitDuringSwing.Contains(proxy.HealthComponent.CoreEntity))
        {
            Vector2 dir = ((Vector2)proxy.AutoAimPosition - _owner.AimingComponent.SensePosition).normalized;
            ActiveMeleeWeapon.Damage.Hit(proxy, _owner, dir, impactposition);
            _hitDuringSwing.Add(proxy.HealthComponent.CoreEntity);
        }
    }

    public void ForceSwap(Weapon weapon, int slot)
    {
        OnWeaponSwap(null, weapon, slot);
    }

    /// <summary>
    /// Unbinding happens before the slot check, so a call for another slot still detaches the
    /// current weapon.
    /// </summary>
    private void OnWeaponSwap(Weapon oldWeapon, Weapon newWeapon, int slot)
    {
        if (ActiveMeleeWeapon)
        {
            ActiveMeleeWeapon.OnMeleeStart -= MeleeSwingStart;
            ActiveMeleeWeapon.OnMeleeStop -= MeleeSwingEnd;
            ActiveMeleeWeapon.OnFire -= Fire;
            ActiveMeleeWeapon.OnStopWantToFire -= StopLoopingHitEffect;
            _swinging = false;
            _hitDuringSwing.Clear();
            _hitRigidbodiesDuringSwing.Clear();
            _hitRagdollRootsDuringSwing.Clear();
        }

        if (slot != WeaponSlot)
        {
            return;
        }

        // Only the first DamageColliderSlots.Count proxies are relinked below, which re-enables
        // them; the list never shrinks, so spares stay disabled.
        foreach (MeleeCollisionProxy proxy in _collisionProxies)
        {
            proxy.DisableColliderProxy();
        }

        if (newWeapon is MeleeWeapon)
        {
            ActiveMeleeWeapon = newWeapon as MeleeWeapon;
            ActiveMeleeWeapon.Damage.DamageWeaponHash = newWeapon.UniqueHash;
            ActiveMeleeWeapon.OnMeleeStart += MeleeSwingStart;
            ActiveMeleeWeapon.OnMeleeStop += MeleeSwingEnd;
            ActiveMeleeWeapon.OnFire += Fire;
            ActiveMeleeWeapon.OnStopWantToFire += StopLoopingHitEffect;

            while (_collisionProxies.Count < ActiveMeleeWeapon.DamageColliderSlots.Count)
            {
                CreateMeleeCollisionProxy();
            }

            int MeleeLayer;
            // Uses the environment team's melee layer instead of the owner's.
            if (ActiveMeleeWeapon.CanHitAllies)
            {
                MeleeLayer = PhysicsDefines.GetTeamMeleeLayer(EntityTeam.ET_TEAM_0_Environment);
            }
            else
            {
                MeleeLayer = PhysicsDefines.GetTeamMeleeLayer(_owner.EntityTeam);
            }

            for (int i = 0; i < ActiveMeleeWeapon.DamageColliderSlots.Count; i++)
            {
                _collisionProxies[i].ActiveMeleeWeaponKnockbackForce = ActiveMeleeWeapon.Damage.KnockbackPower;
                _collisionProxies[i].LinkSlot(ActiveMeleeWeapon.DamageColliderSlots[i].SlotName, ActiveMeleeWeapon.DamageColliderSlots[i].BoneName, MeleeLayer);
            }
        }
    }

    /// <summary>
    /// Needs ActiveMeleeWeapon set, since it reads the knockback value.
    /// </summary>
    private MeleeCollisionProxy CreateMeleeCollisionProxy()
    {
        GameObject proxyGo = new GameObject("DamageCollisonProxy_" + _collisionProxies.Count);
        proxyGo.transform.SetParent(transform);
        MeleeCollisionProxy proxyComponent = proxyGo.AddComponent<MeleeCollisionProxy>();
        // Knockback is copied here and refreshed on each swap, so reused proxies take the
        // current weapon's value.
        proxyComponent.ActiveMeleeWeaponKnockbackForce = ActiveMeleeWeapon.Damage.KnockbackPower;
        _collisionProxies.Add(proxyComponent);

        proxyComponent.OnCollideWithObject += OnCollideWithObject;
        proxyComponent.OnStopCollideWithObject += OnStopCollideWithObject;
        return proxyComponent;
    }

    private void OnStopCollideWithObject()
    {
        StopLoopingHitEffect(WeaponSlot);
    }

    private void OnDestroy()
    {
        if (ActiveMeleeWeapon)
        {
            ActiveMeleeWeapon.OnMeleeStart -= MeleeSwingStart;
            ActiveMeleeWeapon.OnMeleeStop -= MeleeSwingEnd;
            ActiveMeleeWeapon.OnFire -= Fire;
            ActiveMeleeWeapon.OnStopWantToFire -= StopLoopingHitEffect;
        }

        if (_owner && _owner.HasWeaponManagerComponent)
        {
            _owner.WeaponManagerComponent.OnSwitchWeapons[WeaponSlot] -= OnWeaponSwap;
        }
    }
}
