/// <summary>
/// Bundles one damage event: the damaged health component, the source entity, health before and
/// after, the damage description, the proxy hit and the force. None is the default value, which
/// IsNone detects through its four reference fields.
/// </summary>
public struct TakeDamageDescription
{
    public static TakeDamageDescription None
    {
        get
        {
            return new TakeDamageDescription();
        }
    }
    public bool IsNone
    {
        get
        {
            return Context == null &&  Source == null && Damage == null && Proxy == null;
        }
    }

    public HealthComponent Context;
    public CoreEntity Source;
    public float PreviousHealth;
    public float NewHealth;
    public DamageDescription Damage;
    public HealthComponentProxy Proxy;
    public UnityEngine.Vector2 Force;
}
