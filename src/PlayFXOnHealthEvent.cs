/*
 * Spawns a damage FX at this object whenever its health component reports damage, at most once per
 * _minDelay seconds. With 0.5 and a hit at 3.0, hits before 3.5 show nothing. Without a health
 * component, the component removes itself.
 */
using UnityEngine;

public class PlayFXOnHealthEvent : EntitySubComponent
{
    [SerializeField]
    private FXDescription       _takeDamageEvent;

    [SerializeField]
    private float               _minDelay;

    private float               _nextPlayTime;

    protected override void StartClient()
    {
        base.StartClient();
        // Destroy if no health comp is found - we don't have any health reaction
        if (!HasHealthComponent)
        {
            Destroy(this);
            return;
        }
        HealthComponent.OnTakeDamageEvent += PlayTakeDamageEvent;
    }

    protected void PlayTakeDamageEvent(TakeDamageDescription damageDesc)
    {
        if (_takeDamageEvent == null || !_takeDamageEvent.HasContent() || _nextPlayTime > Time.time)
            return;
        _takeDamageEvent.SpawnFX(transform.position, Quaternion.identity, transform);
        _nextPlayTime = Time.time + _minDelay;
    }
}
