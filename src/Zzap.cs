/*
 * Implements a charge-and-release short-range beam on top of WeaponMod for remote clients. Holding
 * fire starts a charge timer and spawns charging effects at each nozzle. Releasing records the end
 * time, and the weapon's OnFire event then clears those effects and fires a beam whose damage and
 * reach scale with the time held. Holding past TimeUntilOvercharge damages the owner and forces
 * firing to stop. With DisableCharge set, the beam instead fires at full strength on press, is
 * refreshed each frame in UpdateClient and deals damage at a fixed interval, with its visuals
 * cached per nozzle index.
 */
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/Zzap")]
public class Zzap : WeaponMod
{
    public DamageDescription ZzapDamage = new();
    public DamageDescription OverchargeDamage = new();

    /// <summary>
    /// Divides every charge fraction below (damage, reach, sound parameter and aim preview), so it
    /// must be nonzero; in DisableCharge mode it is also passed as the duration, which makes the
    /// fraction exactly 1.
    /// </summary>
    public float TimeUntilOvercharge = 2f;
    public float ZzapDistance = 4f;
    public float ZzapWidth = 1f;
    public float MaxParticleDuration = 0.5f;
    public float DamageMultiplier = 4f;

    public GameObject DamageParticleEffect;
    public bool DisableCharge;
    public float DamageIntervalWhenChargeDisabled = 0.5f;
    
    [Header("FX")]
    public FXDescription ChargeIncreasingFX;
    public FXDescription ChargeStopsFX;
    public FXDescription OverchargeFX;

    /// <summary>
    /// Both times start at -1, so a fire with no prior charge measures a duration of 0.
    /// </summary>
    private float _startTime = -1f;
    private float _endTime = -1f;
    private bool _charging;

    /// <summary>
    /// Parallel lists with one charging VFX and one FMOD event per nozzle, filled by StartCharge
    /// and emptied on fire or disable.
    /// </summary>
    private List<GameObject> _chargingVFXs = new List<GameObject>();
    private List<EventInstance> _chargingSFXs = new List<EventInstance>();
    
    /// <summary>
    /// The LineRenderer entry may be null when the prefab has none, which sends the update path to
    /// the transform branch instead.
    /// </summary>
    private Dictionary<int, GameObject> _cachedVFX = new Dictionary<int, GameObject>();
    private Dictionary<int, LineRenderer> _cachedLine = new Dictionary<int, LineRenderer>();
    /// <summary>
    /// Last damage time and the beam length it produced; in DisableCharge mode, frames inside the
    /// damage interval reuse that length instead of casting again.
    /// </summary>
    private float _lastDamageInterval = 0.0f;
    private float _zzapDistance = 0.0f;

    /// <summary>
    /// Static, so every Zzap instance shares this buffer; a cast returns at most 32 hits and
    /// ignores any beyond that.
    /// </summary>
    protected static RaycastHit2D[] raycastHitResultBuffer = new RaycastHit2D[32];

    public override bool OverridesWantFire => true;

    public override bool OverridesAimline => true;

    public override void ActivateWeaponModClient()
    {
        base.ActivateWeaponModClient();

        // OnFire is subscribed only here and removed in DisableWeaponModClient, so the two calls
        // must stay paired or the handler runs twice per shot.
        _ownerWeapon.OnFire += OnFire;
    }

    public override void StartWantToFireOverride()
    {
        base.StartWantToFireOverride();

        // Ignoring a press while already charging keeps _startTime from resetting and stops the
        // charging effects from spawning twice.
        if (!_charging && !DisableCharge)
        {
            StartCharge();
        }

        if (DisableCharge)
        {
            DoZzap(TimeUntilOvercharge);
        }
    }

    public override void StopWantToFireOverride(bool force)
    {
        base.StopWantToFireOverride(force);

        if (_charging && !DisableCharge)
        {
            // This must run before OnFire, which measures the charge as _endTime minus _startTime.
            _endTime = Time.time;

            _charging = false;

            OnStartWantToFireOverrideEvent?.Invoke();
        }
    }

    private void OnFire(int slot)
    {
        if (DisableCharge)
        {
            return;
        }

        // Example: a charge held from 3.0 s to 4.0 s with TimeUntilOvercharge 2 gives a duration
        // of 1, so the sound parameter below is 50 and the beam gets half reach.
        float duration = _endTime - _startTime;

        // Clean up all charging VFXs.
        EventInstance charingEffect;
        foreach (var v in _chargingVFXs)
        {
            Destroy(v);
        }

        foreach (var e in _chargingSFXs)
        {
            if (e.isValid())
            {
                e.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                e.release();
            }
        }

        _chargingVFXs.Clear();
        _chargingSFXs.Clear();

        var count = _owner.AnimationComponent.GetNozzleCount(slot);
        for (int i = 0; i < count; i++)
        {
            ChargeStopsFX.SpawnFX(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), Quaternion.identity, out charingEffect, _owner.AnimationComponent.GetNozzleTransform(WeaponSlot, i));
            if (charingEffect.isValid())
            {
                charingEffect.setParameterByName("Param_ShokkaPistol_Power", duration / TimeUntilOvercharge * 100.0f);
            }
        }

        // A charge held to the full time fires no beam here; reaching TimeUntilOvercharge while
        // holding is handled by OverCharge in UpdateClient.
        if (duration < TimeUntilOvercharge)
        {
            DoZzap(duration);
        }

        OnStopWantToFireOverrideEvent?.Invoke(false);
    }

    public override void UpdateClient()
    {
        base.UpdateClient();

        if (_charging)
        {
            // OverCharge clears _charging, so it triggers once per charge.
            if (_startTime + TimeUntilOvercharge < Time.time)
            {
                OverCharge();
            }
        }

        if (DisableCharge)
        {
            // Passing false moves the cached beam instead of creating a new one, while
            // DealZzapDamage still limits damage to one hit per DamageIntervalWhenChargeDisabled.
            DoZzap(TimeUntilOvercharge, false);
        }
    }

    private void StartCharge()
    {
        _startTime = Time.time;
        _charging = true;
        var count = _owner.AnimationComponent.GetNozzleCount(WeaponSlot);
        for (int i = 0; i < count; i++)
        {
            ChargeIncreasingFX.SpawnFX(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), Quaternion.identity, out var chargingVFX, out var chargingSFX, _owner.AnimationComponent.GetNozzleTransform(WeaponSlot, i));
            // A null VFX is still added, so both lists keep exactly one entry per nozzle.
            if (chargingVFX)
            {
                chargingVFX.transform.localPosition = _owner.AnimationComponent.GetNozzleFollower(WeaponSlot, i).OffsetPosition;
            }
            _chargingVFXs.Add(chargingVFX);
            _chargingSFXs.Add(chargingSFX);
        }
    }

    private void OverCharge()
    {
        // Do effects on the owner when overcharge.
        OverchargeDamage.Hit(_owner, _owner, Vector2.zero, Vector2.zero);
        var count = _owner.AnimationComponent.GetNozzleCount(WeaponSlot);
        for (int i = 0; i < count; i++)
        {
            OverchargeFX?.SpawnFX(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), Quaternion.identity, ownerTransform: null);
        }

        _owner.WeaponManagerComponent.StopFiringWeapon(_ownerWeapon.WeaponSlot, true);

        // Set charging back to false when overcharged.
        _charging = false;
    }

    private void DoZzap(float duration, bool handleEffect = true)
    {
        // The distance is shared across nozzles, and each DealZzapDamage call overwrites it before
        // that nozzle's effect is drawn.
        float distance = 0.0f;
        var count = _owner.AnimationComponent.GetNozzleCount(WeaponSlot);
        for (int i = 0; i < count; i++)
        {
            Vector2 position = _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i);
            Vector2 direction = _owner.AnimationComponent.GetAimDirection(WeaponSlot, i);
            DealZzapDamage(duration, direction, position, ref distance);
            if (handleEffect)
            {
                SpawnZZapEffect(position, direction, distance, i);
            }
            else
            {
                UpdateZZapEffect(position, direction, distance, i);
            }
        }
    }

    private void DealZzapDamage(float duration, Vector2 direction, Vector2 position, ref float distance)
    {
        // Inside the interval no damage is dealt, and the last computed length is reused so the
        // beam keeps its size.
        if (DisableCharge && _lastDamageInterval + DamageIntervalWhenChargeDisabled > Time.time)
        {
            distance = _zzapDistance;
            return;
        }
        _lastDamageInterval = Time.time;

        // The scaled damage is written into the shared DamageDescription and restored at the end,
        // so the scaling never compounds across shots.
        float originDamage = ZzapDamage.Damage;
        ZzapDamage.DamageWeaponHash = _ownerWeapon.UniqueHash;
        // Mathf.Lerp clamps its fraction to 0..1. With DamageMultiplier 4, a 1 s charge out of 2 s
        // deals 2.5 times base damage.
        ZzapDamage.Damage *= Mathf.Lerp(1f, DamageMultiplier, duration / TimeUntilOvercharge);
        
        float rotation = ((Vector2.Angle(Vector2.zero, direction) + BOXCAST_ROTATION_OFFSET));

        // Example: with ZzapDistance 4, a 1 s charge out of 2 s reaches 2 units.
        distance = ZzapDistance * (duration / TimeUntilOvercharge);
        // The box is cast from SensePosition rather than from the nozzle, so the cast is
        // lengthened by the gap between them. That gap is subtracted again when a wall cuts the
        // beam short.
        var originDistance = (position - _owner.AimingComponent.SensePosition).magnitude;
        int numberOfHits = Physics2D.BoxCastNonAlloc(_owner.AimingComponent.SensePosition, Vector2.one * 0.5f, rotation, direction, raycastHitResultBuffer, distance + originDistance, PhysicsDefines.GetTeamProjectileLayerCollisionMask(_owner.EntityTeam));

        var hits = new HashSet<HealthComponentProxy>();
        for (int i = 0; i < numberOfHits; i++)
        {
            RaycastHit2D hit = raycastHitResultBuffer[i];
            var proxy = hit.collider.GetComponent<HealthComponentProxy>();
            // Collecting into a HashSet means a proxy that appears in several hits is damaged only
            // once.
            if (proxy)
            {
                hits.Add(proxy);
            }

            // layer cannot pass through.
            if (hit.collider.gameObject.layer == PhysicsDefines.ImpassableLayer)
            {
                // The impassable collider's own proxy was already added above, and all hits after
                // it are dropped.
                distance = hit.distance - originDistance;
                break;
            }
        }

        _zzapDistance = distance;

        ZzapDamage.Hit(hits, _owner, _owner.AimingComponent.CurrentAimDirection[_ownerWeapon.WeaponSlot]);

        ZzapDamage.Damage = originDamage;
    }

    private void SpawnZZapEffect(Vector2 position, Vector2 direction, float length, int nozzleIndex)
    {
        if (!DamageParticleEffect)
        {
            return;
        }

        // Each call creates a new object and replaces this nozzle's cache entry, so later updates
        // move only the newest instance.
        var zzapEffect = Instantiate(DamageParticleEffect);
        // If the length can be changed, do not rotate the object or change the scale.
        if (_cachedVFX.ContainsKey(nozzleIndex))
        {
            _cachedVFX[nozzleIndex] = zzapEffect;
        }
        else
        {
            _cachedVFX.Add(nozzleIndex, zzapEffect);
        }
        var lineRenderer = zzapEffect.GetComponent<LineRenderer>();
        if (_cachedLine.ContainsKey(nozzleIndex))
        {
            _cachedLine[nozzleIndex] = lineRenderer;
        }
        else
        {
            _cachedLine.Add(nozzleIndex, lineRenderer);
        }
        if (lineRenderer)
        {
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, position);
            lineRenderer.SetPosition(1, position + direction * length);
        }
        else
        {
            zzapEffect.transform.position = position;
            zzapEffect.transform.localScale = new Vector3(length, ZzapWidth);
            // For a unit direction, Acos of x signed by y gives its angle in degrees; for example
            // (0,-1) gives -90, which lines the scaled x axis up with the beam.
            var angle = Mathf.Acos(direction.x) * Mathf.Rad2Deg * (direction.y < 0 ? -1 : 1);
            zzapEffect.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }
    }

    private void UpdateZZapEffect(Vector2 position, Vector2 direction, float length, int nozzleIndex)
    {
        // Nothing is drawn until SpawnZZapEffect has cached an effect for this nozzle, and Unity's
        // null check also catches an effect that has been destroyed.
        if (!_cachedVFX.ContainsKey(nozzleIndex) || _cachedVFX[nozzleIndex] == null)
        {
            return;
        }

        if (_cachedLine.ContainsKey(nozzleIndex) && _cachedLine[nozzleIndex] != null)
        {
            _cachedLine[nozzleIndex].positionCount = 2;
            _cachedLine[nozzleIndex].SetPosition(0, position);
            _cachedLine[nozzleIndex].SetPosition(1, position + direction * length);
        }
        else
        {
            _cachedVFX[nozzleIndex].transform.position = position;
            _cachedVFX[nozzleIndex].transform.localScale = new Vector3(length, ZzapWidth);
            var angle = Mathf.Acos(direction.x) * Mathf.Rad2Deg * (direction.y < 0 ? -1 : 1);
            _cachedVFX[nozzleIndex].transform.rotation = Quaternion.Euler(0f, 0f, angle);
        }
    }

    /// <summary>
    /// Builds a three-point preview from nozzle 0 only: start, midpoint and end.
    /// </summary>
    public override List<Vector3> AimlineOverride()
    {
        List<Vector3> aimline = new List<Vector3>();

        Vector2 aimOrigin = _owner.AnimationComponent.GetNozzlePosition(WeaponSlot, 0);
        Vector2 aimDirection = _owner.AnimationComponent.GetAimDirection(WeaponSlot, 0);

        // The maximum range of the zzap.
        float maxRange = ZzapDistance;

        if (_charging)
        {
            float chargingDuration = Time.time - _startTime;

            // The preview grows with the time held; for example, 1 s of a 2 s charge shows 2 of 4
            // units.
            maxRange = ZzapDistance * (chargingDuration / TimeUntilOvercharge);
        }

        Vector2 maxEnd = aimOrigin + aimDirection * maxRange;

        float rootMaxRange = Vector2.Distance(_owner.AimingComponent.SensePosition, aimOrigin);
        // Casts toward the nozzle from a point behind it, set back by the distance between the
        // sense position and the nozzle, to find a wall in that gap. On a hit, both ends collapse
        // onto the hit point and the preview has zero length.
        var raycastHit = Physics2D.Raycast(aimOrigin - aimDirection * rootMaxRange, aimDirection, rootMaxRange, PhysicsDefines.ImpassableLayerOnlyMask);
        if (raycastHit)
        {
            // Stretch this to cover source origin to owner origin.
            aimOrigin = raycastHit.point;
            maxEnd = raycastHit.point;
        }
        else
        {
            var advCheckRaycastHit = Physics2D.Raycast(aimOrigin, aimDirection, maxRange, PhysicsDefines.ImpassableLayerOnlyMask);
            if (advCheckRaycastHit)
            {
                maxEnd = advCheckRaycastHit.point;
            }
        }

        aimline.Add(aimOrigin);
        aimline.Add((aimOrigin + maxEnd) * 0.5f);
        aimline.Add(maxEnd);

        return aimline;
    }

    public override void DisableWeaponModClient()
    {
        base.DisableWeaponModClient();

        // Torn down here too, so unequipping mid-charge leaves no charging VFX or sound playing.
        foreach(var v in _chargingVFXs)
        {
            Destroy(v);
        }
        foreach (var e in _chargingSFXs)
        {
            if (e.isValid())
            {
                e.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                e.release();
            }
        }

        // Beam objects persist only in DisableCharge mode; calling Destroy on a LineRenderer
        // removes only that component.
        if (DisableCharge)
        {
            foreach (var v in _cachedVFX)
            {
                Destroy(v.Value);
            }
            foreach (var l in _cachedLine)
            {
                Destroy(l.Value);
            }
        }

        _ownerWeapon.OnFire -= OnFire;

        // Passing true marks this stop as coming from unequip, unlike the normal release in
        // OnFire, which passes false.
        OnStopWantToFireOverrideEvent?.Invoke(true);
    }
}
