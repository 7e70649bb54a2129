using UnityEngine;

/// <summary>
/// Blends the energy shield's dissolve value towards a target (1 whole, 0 gone) and shimmers it
/// for a moment when the shield is hit.
/// </summary>
public class EnergyShieldDissolveController : MonoBehaviour
{
    public float BlendSpeed = 2f;
    public float ShimmerDuration = 0.2f;

    protected float _dissolveValue = 1f;
    protected float _targetDissolveValue = 1f;
    protected float _shimmerEndTime;

    public void BlendToDissolveValue(float value)
    {
        _targetDissolveValue = Mathf.Clamp01(value);
    }

    public void Shimmer()
    {
        _shimmerEndTime = Time.time + ShimmerDuration;
    }

    protected void Update()
    {
        _dissolveValue = Mathf.MoveTowards(_dissolveValue, _targetDissolveValue, BlendSpeed * Time.deltaTime);
    }
}
