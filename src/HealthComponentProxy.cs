/*
 * Acts as one hit zone of a HealthComponent, found in a parent or set in the inspector. It
 * registers for an id, scales incoming damage by type and weak-point multipliers, and forwards it
 * to HealthComponent.TakeDamage with itself as the hit proxy. It also follows the shield:
 * energy-shield proxies have their colliders and particles on only while the shield is above zero,
 * and other proxies only while it is empty, with dissolve visuals and FMOD effects on depletion
 * and recharge. Subscriptions made in Awake, InitializeShield and Start are removed in OnDestroy.
 * On death the proxy is destroyed or deactivated, and it comes back when health rises from zero.
 */
using FMOD.Studio;
using UnityEngine;

public class HealthComponentProxy : MonoBehaviour
{
    /// <summary>
    ///     FIelds
    /// </summary>
    /// Damage variables
    [Header("Damage settings")]
    public bool WeakPoint;

    /// <summary>
    /// Drops hits whose description is not force damage.
    /// </summary>
    public bool IgnoreNonForceDamage;

    public bool CanBePenetrated = true;

    // This component will only damage health based on the mulitplier attached to the DamageType
    [Header("Typed damage modifiers")] public DamageTypeModifierDictionary DamageTakenMultipliers =
        SerializableEnumDictionary<EDamageType, float>.New<DamageTypeModifierDictionary>(1f);

    [Header("HealthComponent")]
    // Ref to physics proxies health component
    [SerializeField]
    protected HealthComponent _linkedHealthComponent;

    [Header("Death Destruction")] [Tooltip("Do we want to destroy and disable the pieces attached to this if the killing blow was made against this object")]
    public bool DestroyOnKillingBlow = false;
    public FXDescription OnDestroyFX;
    
    [Header("Auto Aim")]
    public float AllowedAngleOffsetToTarget = 25f;
    /// <summary>
    /// Offset from the transform, stored in unscaled local units.
    /// </summary>
    [SerializeField] protected Vector2 _autoAimPosition;

    [Header("Energyshield")]
    [SerializeField]
    public bool IsEnergyShieldProxy = false;

    [HideInInspectorIfNot("IsEnergyShieldProxy")]
    [SerializeField]
    protected EnergyShieldDissolveController EnergyShieldDissolveController;

    [HideInInspectorIfNot("IsEnergyShieldProxy")]
    [SerializeField]
    protected FXDescription EnergyDepletedFX;

    [HideInInspectorIfNot("IsEnergyShieldProxy")]
    [SerializeField]
    protected FXDescription EnergyRechargedFX;

    [HideInInspectorIfNot("IsEnergyShieldProxy")]
    [SerializeField]
    protected FXDescription ContinuousEnergyShieldFX;

    /// <summary>
    /// Looping shield sound handle, stopped and released on depletion and in OnDestroy.
    /// </summary>
    private FMOD.Studio.EventInstance _continuousEnergyShield;

    [Header("Internal - Dont touch this")]
    public int ProxyId = -1;


    /// <summary>
    /// Cached in Awake and switched by SetProxyEnabled.
    /// </summary>
    protected Collider2D[] _proxyColliders;

    protected ParticleSystem _proxyAttachedParticleSystem;

    /// <summary>
    ///     Properties
    /// </summary>
    public HealthComponent HealthComponent => _linkedHealthComponent;

    public Vector2 AutoAimPosition
    {
        // Position (2,0), lossy scale (2,1) and offset (1,1) give (4,1); the setter divides by
        // scale to recover (1,1).
        get => (Vector2) transform.position + Vector2.Scale(_autoAimPosition, transform.lossyScale);
        set
        {
            var scale = (Vector2) transform.lossyScale;
            scale.x = 1 / scale.x;
            scale.y = 1 / scale.y;

            _autoAimPosition = Vector2.Scale(scale, value - (Vector2) transform.position);
        }
    }
    
    /// <summary>
    ///     Methods
    /// </summary>
  
    protected void Awake()
    {
        // Colliders and particles are cached before InitializeShield, which switches them.
        _proxyColliders = GetComponentsInChildren<Collider2D>();

        _proxyAttachedParticleSystem = GetComponentInChildren<ParticleSystem>();

        RegisterHealthComponent();

        /// Has to be called in Awake as we want to update the energy shield values before the visual layer is instantiated in the Start loop.
        if (HealthComponent)
        {
            // If the component has not run PreStartClient yet, its shield values are not final, so
            // setup waits for OnInit.
            if (HealthComponent.Initialized)
                InitializeShield();
            else
                HealthComponent.OnInit += InitializeShield;
        }
        else
        {
            Debug.LogError($"HealthComponent was not valid upon awake for the {nameof(HealthComponentProxy)}! On: {gameObject.name}");
        }

        // Moves the proxy onto its team's layer unless it is on the impassable layer, falling back
        // to a CoreEntity on the component's own object.
        if (gameObject.layer != PhysicsDefines.ImpassableLayer && HealthComponent)
        {
            CoreEntity linkedEntity = HealthComponent.CoreEntity;

            if (!linkedEntity)
                linkedEntity = HealthComponent.GetComponent<CoreEntity>();

            gameObject.layer = PhysicsDefines.GetTeamLayer(linkedEntity.EntityTeam);
        }
    }

    protected void RegisterHealthComponent()
    {
        // An inspector reference is kept; otherwise the nearest parent component is used, and
        // without one nothing registers and Start destroys the object.
        if (!_linkedHealthComponent)
        {
            _linkedHealthComponent = GetComponentInParent<HealthComponent>();

            /// No health component, then just destroy all the healthcomponent proxies
            if (!_linkedHealthComponent)
                return;
        }

        HealthComponent.RegisterProxy(this);
    }

    protected void InitializeShield()
    {
        // The parameter given to SetProxyEnabled below is true for a shield proxy while shield
        // remains, and for a normal proxy while shield is empty.
        if (enabled)
            gameObject.SetActive(true);

        /// Disable or enable proxies depending on wheter we have energyshield
        SetProxyEnabled(HealthComponent.CurrentShieldHealth > 0f == IsEnergyShieldProxy);

        /// Snap the dissolve value to the current shield health
        if (EnergyShieldDissolveController)
        {
            // Snaps the dissolve to the shield fraction, for example 40 of 100 gives 0.4.
            EnergyShieldDissolveController.BlendToDissolveValue(
                HealthComponent.CurrentShieldHealth / HealthComponent.MaxShieldHealth);
        }

        if (ContinuousEnergyShieldFX != null &&
            ContinuousEnergyShieldFX.HasContent() &&
            HealthComponent.CurrentShieldHealth > 0f)
            ContinuousEnergyShieldFX.SpawnFX(transform.position, transform.rotation, out _continuousEnergyShield, HealthComponent.transform);

        /// Subscribe to energy shield change events
        HealthComponent.OnShieldChangedEvent += OnEnergyShieldChanged;
    }

    /// <summary>
    /// Runs on every receiver of a shield change, so visuals follow remote copies as well.
    /// </summary>
    private void OnEnergyShieldChanged(HealthComponent context, CoreEntity source, float previousShield, float newShield)
    {
        /// Check if this proxy is still relevant
        if (!HealthComponent)
            return;

        SetProxyEnabled(newShield > 0f == IsEnergyShieldProxy);

        /// Dissolve the shield
        if (IsEnergyShieldProxy)
        {
            if (EnergyShieldDissolveController)
            {
                EnergyShieldDissolveController.BlendToDissolveValue(
                    HealthComponent.CurrentShieldHealth / HealthComponent.MaxShieldHealth);

                // Only drops in shield shimmer; regeneration does not.
                if (previousShield > newShield)
                    EnergyShieldDissolveController.Shimmer();
            }

            // Emptying the shield plays the depleted effect and fades out the looping sound.
            if (newShield <= 0f)
            {
                /// Play depleted fx
                if (EnergyDepletedFX != null && EnergyDepletedFX.HasContent())
                    EnergyDepletedFX.SpawnFX(transform.position, transform.rotation, HealthComponent.transform);

                /// Play continuous energy shield fx
                if (_continuousEnergyShield.isValid())
                {
                    _continuousEnergyShield.stop(STOP_MODE.ALLOWFADEOUT);
                    _continuousEnergyShield.release();
                }
            }

            // Recovering from empty plays the recharge effect and restarts the loop if it is not
            // already playing.
            if (previousShield <= 0f)
            {
                /// Play recharged fx
                if (EnergyRechargedFX != null && EnergyRechargedFX.HasContent())
                    EnergyRechargedFX.SpawnFX(transform.position, transform.rotation, HealthComponent.transform);

                /// Play continuous energy shield fx
                if (ContinuousEnergyShieldFX != null &&
                    ContinuousEnergyShieldFX.HasContent() &&
                    !_continuousEnergyShield.isValid())
                    ContinuousEnergyShieldFX.SpawnFX(transform.position, transform.rotation, out _continuousEnergyShield, HealthComponent.transform);
            }
        }
    }

    protected void OnDestroy()
    {
        // Releases the sound even when the health component is already gone.
        if (_continuousEnergyShield.isValid())
        {
            _continuousEnergyShield.stop(STOP_MODE.ALLOWFADEOUT);
            _continuousEnergyShield.release();
        }

        // Can happen on exiting playmode
        if (!HealthComponent)
            return;

        HealthComponent.UnregisterProxy(this);

        HealthComponent.OnShieldChangedEvent -= OnEnergyShieldChanged;

        // The OnInit removal covers proxies destroyed before the component finished initializing.
        HealthComponent.OnDeathEvent -= Cleanup;
        HealthComponent.OnInit -= InitializeShield;
    }

    protected void SetProxyEnabled(bool enabled)
    {
        /// Enable or disable all colliders under this proxy parent
        if(_proxyColliders != null)
        {
            foreach (var proxyCollider in _proxyColliders)
            {
                proxyCollider.enabled = enabled;
            }
        }

        if (_proxyAttachedParticleSystem)
        {
            if (enabled == true)
            {
                // Particles are started or stopped only when their state has to change.
                if (_proxyAttachedParticleSystem.isPlaying == false)
                    _proxyAttachedParticleSystem.Play();
            }
            else
            {
                if (_proxyAttachedParticleSystem.isPlaying == true)
                    _proxyAttachedParticleSystem.Stop();
            }
        }
    }

    void Start()
    {
        // A proxy without a health component destroys itself here.
        if (!HealthComponent)
        {
            Destroy(gameObject);
            return;
        }

        HealthComponent.OnDeathEvent += Cleanup;
        HealthComponent.OnHealthChangedEvent += OnChangeHealth;
    }

    private void Cleanup(HealthComponent context, CoreEntity source, EDamageType killingDamageType)
    {
        // Only entities that destroy on death and have no pool identifier are destroyed; otherwise
        // the proxy deactivates so it can be reused.
        if (context.DestroyOnDeath && string.IsNullOrEmpty(context.CoreEntity.ObjectPoolIdentifier))
            Destroy(gameObject);
        else
            gameObject.SetActive(false);
    }

    private void OnChangeHealth(HealthComponent context, CoreEntity source, float previousHealth, float newHealth)
    {
        // A deactivated proxy stays subscribed, so a heal or refill from zero reactivates it.
        if (previousHealth <= 0f && newHealth > 0)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }
    }

    public void TakeDamage(DamageDescription damage, CoreEntity source, Vector2 force)
    {
        if (IgnoreNonForceDamage && !damage.IsForceDamage)
            return;

        DamageDescription damageDescription = new DamageDescription(damage);
        // With damage 10 and a type multiplier of 0.5 this gives 5; a weak point with multiplier 3
        // then gives 15.
        damageDescription.Damage = damageDescription.Damage * DamageTakenMultipliers[damage.DamageType];

        if (WeakPoint)
        {
            damageDescription.Damage = damageDescription.WeakPointDamageMultiplier * damageDescription.Damage;
        }
        else
        {
            // Non-weak hits record a zero weak-point multiplier and keep their damage unchanged.
            damageDescription.WeakPointDamageMultiplier = 0f;
        }

        HealthComponent.TakeDamage(damageDescription, source, this, force);
    }

    protected void OnValidate()
    {
        // Runs in the editor, linking the component and assigning an id when none exists.
        if (_linkedHealthComponent == null)
        {
            _linkedHealthComponent = GetComponentInParent<HealthComponent>();
        }

        /// If proxy id is not assigned then supply a new
        if (ProxyId < 0)
            RegisterHealthComponent();

        var rb = GetComponent<Rigidbody2D>();
        // Proxy bodies are forced to kinematic.
        if (rb && rb.bodyType != RigidbodyType2D.Kinematic)
            rb.bodyType = RigidbodyType2D.Kinematic;
    }
}
