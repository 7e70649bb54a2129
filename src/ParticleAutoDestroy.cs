/*
 * Particle helpers: a component that removes or deactivates a particle object once it and its
 * children have no live particles, a size comparer, and a networked component that damages
 * whatever its emitters' particles overlap. ParticleEffectDamage runs on the owning client every
 * _damageInterval seconds. It copies up to MAX_PARTICLES particles from the emitters into world
 * space, sorts them largest first, and casts one circle for each particle that does not sit inside
 * an already cast circle. Health proxies found by those casts go into a set, so each is hit at
 * most once per tick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(ParticleSystem))]
public class ParticleAutoDestroy : MonoBehaviour
{
    public bool disableOnDeath;
    /// <summary>
    /// Runs on every enable, so with disableOnDeath a pooled object starts waiting again each time
    /// it is switched back on.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(WaitUntillNotAlive());
    }
    IEnumerator WaitUntillNotAlive()
    {
        ParticleSystem PS = GetComponent<ParticleSystem>();
        // IsAlive(true) also checks child systems; a playing cutscene ends the wait early
        // regardless of particles.
        yield return new WaitUntil(() => !PS.IsAlive(true) || Cutscenes.IsPlaying);
        if (disableOnDeath)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}

/// <summary>
/// Pairs a particle with its emitter, because a particle's current size is evaluated against its
/// own system's size settings.
/// </summary>
public struct FullParticleDescription
{
    public ParticleSystem                   Emitter;
    public ParticleSystem.Particle          Particle;

    public Vector3 GetCurrentSize3D()
    {
        return Particle.GetCurrentSize3D(Emitter);
    }
}

/// <summary>
/// Orders particles by descending x*y size, so the largest are cast first and smaller ones inside
/// them can be skipped. Example: sizes 2x2 (4) and 1x3 (3) put the 2x2 first, because
/// csizey.CompareTo(csizex) reverses the usual order.
/// </summary>
public class CompareParticle : IComparer<FullParticleDescription>
{
    public int Compare(FullParticleDescription p1, FullParticleDescription p2)
    {
        Vector3     scalex  = p1.GetCurrentSize3D();
        Vector3     scaley  = p2.GetCurrentSize3D();
        
        float       csizex  = scalex.x * scalex.y;
        float       csizey  = scaley.x * scaley.y;
        return csizey.CompareTo(csizex);
    }
}

[RequireComponent(typeof(ParticleSystem))]
public class ParticleEffectDamage : ZENMERENNetworkBehaviour
{
    [HideInInspector]
    public CoreEntity       Owner;

    /// <summary>
    /// Cap on particles gathered per tick across all emitters; it also sizes the buffers below.
    /// </summary>
    protected const int MAX_PARTICLES = 100;

    [Header("Damage information"), SerializeField]
    protected float         _damageInterval = 0.2f;

    public DamageDescription Damage = new();

    // Not trivial to find all active particles from the main system of our Cutscene Slot Machine
    // Instead we need to collect the subemitters that manage them.
    [Header("Emitter")]
    public List<ParticleSystem> DamageDealingEmitters = new();

    /// <summary>
    /// Scratch buffer for one emitter's GetParticles call, reused for each emitter.
    /// </summary>
    protected ParticleSystem.Particle[]     _particleBuffer      = new ParticleSystem.Particle[MAX_PARTICLES];
    protected FullParticleDescription[]     _particles = new FullParticleDescription[MAX_PARTICLES];
    protected int                           _collectedParticleCount;
    /// <summary>
    /// Circle centres and radii already cast this tick; used to skip overlapping particles and
    /// drawn by OnDrawGizmosSelected.
    /// </summary>
    protected Dictionary<Vector2, float>    _validatedPosAndRange   = new(MAX_PARTICLES);
    /// <summary>
    /// At most 16 colliders are returned per circle cast.
    /// </summary>
    protected Collider2D[]                  _hitColliders           = new Collider2D[16];
    protected float                         _previousTickTime;

    protected HashSet<HealthComponentProxy> _hitProxies = new();
    protected HashSet<CoreEntity>           _hitEntities = new();

    protected bool                          _isLocalSpace;

    /// <summary>
    /// -1 sets every bit, so all layers are hit until SetOwner supplies a mask.
    /// </summary>
    protected int _layerMask = -1;

    protected override void StartClient()
    {
        base.StartClient();
        // With no emitters assigned, the particle system on this object is used.
        if (DamageDealingEmitters.Count <= 0)
        {
            DamageDealingEmitters.Add   (GetComponent<ParticleSystem>());
        }
    }
    
    public void SetOwner(CoreEntity owner, int collisionLayerMask)
    {
        Owner = owner;
        _layerMask = collisionLayerMask;
    }

    protected override void UpdateClient()
    {
        base.UpdateClient();

        // Only the local owner deals damage; an ownerless effect deals it on the client whose
        // photonView is mine.
        if (Owner && !Owner.IsLocal || !Owner && !photonView.IsMine)
        {
            return;
        }
        // Example: with the 0.2 default and a last tick at 10.0, nothing happens until Time.time
        // reaches 10.2. The timestamp is set only after a tick with live particles, so an empty
        // effect is checked again every frame.
        if (_damageInterval + _previousTickTime > Time.time)
        {
            return;
        }

        // Updates the cache of particle data in the _particles array
        UpdateParticlePositions();

        // Get the amount of alive particles; return if there are none
        if (GetAmountActiveParticles() <= 0)
        {
            return;
        }

        DamageTick();
        _previousTickTime = Time.time;
    }

    protected void DamageTick()
    {
        if (CollectHitHealthProxies(ref _hitProxies) > 0)
        {
            Damage.Hit(_hitProxies, Owner, new Vector2(transform.forward.x, transform.forward.y));
        }
    }

    protected int CollectHitHealthProxies(ref HashSet<HealthComponentProxy> hitProxies)
    {
        // Reset the buffer size so the hit colliders list doesn't contain old information
        System.Array.Clear(_hitColliders, 0, _hitColliders.Length);

        // For debugging purposes
        _validatedPosAndRange.Clear();

        hitProxies.Clear();
        
        // Sorting by size puts the largest circles into _validatedPosAndRange first.
        System.Array.Sort(_particles, new CompareParticle());
        
        for (int i = 0, processLength = _particles.Length; i < processLength; i++)
        {
            // The loop ends at the first entry with no remaining lifetime.
            if (_particles[i].Particle.remainingLifetime <= 0f)
            {
                break;
            }

            Vector3 scale = _particles[i].GetCurrentSize3D();
            // Half the smaller side: a 1 x 0.6 particle gives radius 0.3.
            float   particleRadius = Mathf.Min(scale.x, scale.y) / 2f;

            // If an overlapped circle overlaps with another we can safely assume that a collider check would return the same results
            // There are potential gaps that this exploits, but as these gaps tend to be too small to actually stop the endless spam of particles they hit - tests appear inconclusive
            bool overlapsExisting = false;
            foreach (KeyValuePair<Vector2, float> validatedEntry in _validatedPosAndRange)
            {
                // Circles with a near-zero radius are never used to skip a particle.
                if (validatedEntry.Value <= 0.001f)
                    continue;

                float   sqrmag  = validatedEntry.Value * validatedEntry.Value;
                // A particle is skipped when its centre lies inside a cast circle. Example: a
                // circle at (0,0) with radius 0.5 and a particle at (0.3,0.2) give 0.13 < 0.25.
                if ((validatedEntry.Key - (Vector2)_particles[i].Particle.position).SqrMagnitude() < sqrmag)
                {
                    overlapsExisting = true;

                    break;
                }
            }

            if (!overlapsExisting)
            {
                // A particle at an already recorded position replaces that entry.
                _validatedPosAndRange[_particles[i].Particle.position] = particleRadius;
                Physics2D.OverlapCircleNonAlloc(_particles[i].Particle.position, particleRadius, _hitColliders, _layerMask);

                foreach (Collider2D hit in _hitColliders)
                {
                    // Reading stops at the first empty slot in the collider buffer.
                    if (hit == null)
                        break;

                    HealthComponentProxy proxy;
                    if ((proxy = hit.GetComponent<HealthComponentProxy>()))
                    {
                        // hitProxies is a set, so a proxy caught by several circles is damaged
                        // once.
                        hitProxies.Add(proxy);
                    }
                }
            }
        }

        return hitProxies.Count;
    }

    protected void UpdateParticlePositions()
    {
        System.Array.Clear(_particleBuffer, 0, _particleBuffer.Length);
        _collectedParticleCount = 0;

        foreach (ParticleSystem emitter in DamageDealingEmitters)
        {
            if (emitter)
            {
                int particlesFromEmitter = emitter.GetParticles(_particleBuffer, MAX_PARTICLES);
                // Example: emitters with 60 and 70 particles resize the array to 60, then to
                // min(100, 130) = 100. The copy then stops after 40 particles from the second
                // emitter.
                System.Array.Resize(ref _particles, Mathf.Min(MAX_PARTICLES, _collectedParticleCount + particlesFromEmitter));

                for (int i = 0; i < particlesFromEmitter; i++)
                {
                    _particles[_collectedParticleCount].Particle = _particleBuffer[i];
                    _particles[_collectedParticleCount].Emitter = emitter;

                    if (emitter.main.simulationSpace == ParticleSystemSimulationSpace.Local)
                    {
                        // Local-space positions are transformed by the emitter's position, rotation
                        // and scale.
                        _particles[_collectedParticleCount].Particle.position = emitter.transform.TransformPoint(_particles[_collectedParticleCount].Particle.position);
                    }

                    _collectedParticleCount++;

                    if (_collectedParticleCount >= MAX_PARTICLES)
                    {
                        // Exceeding the particle buffer limit
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts the leading entries with positive remaining lifetime, stopping at the first entry
    /// that has none.
    /// </summary>
    protected int GetAmountActiveParticles()
    {
        int active = 0;

        foreach (FullParticleDescription particle in _particles)
        {
            ParticleSystem.Particle myParticle = particle.Particle;

            if (!(myParticle.remainingLifetime > 0f)) 
            {
                break;
            }
            ++active;
        }
        
        return active;
    }

    private void OnDrawGizmosSelected()
    {
        //  Just a debug
        foreach (KeyValuePair<Vector2, float> position in _validatedPosAndRange)
        {
            // Shows the circles cast in the last tick when the object is selected in the editor.
            Gizmos.DrawWireSphere(position.Key, position.Value);
        }
    }
}
