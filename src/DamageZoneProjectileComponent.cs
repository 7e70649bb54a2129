/*
 * A projectile zone that reports entities entering and leaving its trigger through the EntityEnter
 * and EntityExit delegates. Awake passes the instance to DamageZoneProjectileManager under PoolID
 * to link those delegates, and OnDestroy unlinks it with the same key. The trigger callbacks only
 * resolve the collider's HealthComponentProxy to its entity and invoke the delegates.
 */
using UnityEngine;

public class DamageZoneProjectileComponent : ProjectileSubComponent
{
    public delegate void OnEntityEnter(HealthComponentProxy proxy, CoreEntity entity, DamageZoneProjectileComponent projectile);
    public delegate void OnEntityExit(HealthComponentProxy proxy, CoreEntity entity, DamageZoneProjectileComponent projectile);
    public OnEntityEnter EntityEnter;
    public OnEntityExit EntityExit;
    /// <summary>
    /// Key under which the manager links and later unlinks this zone's delegates.
    /// </summary>
    public string PoolID = "";
    public DamageDescription Damage;
    public float DamageInterval = 0.2f;
    public DamageZoneDirection DamageZoneDirection = DamageZoneDirection.InDirection;
    [HideInInspector]
    public Vector2 DamageZoneDirectionValue = Vector2.zero;
    [Header("FX")]
    public FXDescription OnDamageFX;
    public override void SetOwner(CoreEntity newOwner, Weapon weapon)
    {
        base.SetOwner(newOwner, weapon);
    }
    protected override void Awake()
    {
        base.Awake();
        DamageZoneProjectileManager.LinkDamageZoneProjectileDelegates(PoolID, this);
    }
    protected void OnDestroy()
    {
        DamageZoneProjectileManager.UnlinkDamageZoneProjectileDelegates(PoolID, this);
    }

    protected void OnTriggerEnter2D(Collider2D collision)
    {
        // Colliders without a HealthComponentProxy are ignored, and the delegates are not invoked
        // for them.
        var proxy = collision.GetComponent<HealthComponentProxy>();
        if (proxy)
        {
            var entity = proxy.HealthComponent.CoreEntity;
            EntityEnter?.Invoke(proxy, entity, this);
        }
    }
    protected void OnTriggerExit2D(Collider2D collision)
    {
        var proxy = collision.GetComponent<HealthComponentProxy>();
        if (proxy)
        {
            var entity = proxy.HealthComponent.CoreEntity;
            EntityExit?.Invoke(proxy, entity, this);
        }
    }
}
