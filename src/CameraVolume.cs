/*
 * Base trigger that switches a camera effect on when an entity enters and off when one leaves.
 * Subclasses override ApplyCameraEffect and RemoveCameraEffect and must call base so that
 * _effectActive tracks the state.
 */
using UnityEngine;

public class CameraVolume : EntityTrigger
{
    protected bool _effectActive;

    protected override void TriggerEntered(CoreEntity entity)
    {
        base.TriggerEntered(entity);
        SetEffectActive(true);
    }

    protected override void TriggerLeft(CoreEntity entity)
    {
        base.TriggerLeft(entity);
        SetEffectActive(false);
    }

    private void SetEffectActive(bool active)
    {
        // Ignores repeated calls with the same state, so entering twice does not register the
        // effect twice.
        if (active == _effectActive) return;

        if (active)
        {
            ApplyCameraEffect();
        }
        else
        {
            RemoveCameraEffect();
        }
    }

    private void OnDestroy()
    {
        RemoveCameraEffect();
    }

    private void OnDisable()
    {
        RemoveCameraEffect();
    }

    protected virtual void ApplyCameraEffect()
    {
        _effectActive = true;
    }

    protected virtual void RemoveCameraEffect()
    {
        _effectActive = false;
    }

    private void OnValidate()
    {
        // Editor validation that forces the team filter to include players and turns LocalOnly on.
        if (!Bitmask.CompareBitmask(EntityTeam.ET_TEAM_1_Players, TeamFilter))
        {
            TeamFilter |= EntityTeam.ET_TEAM_1_Players;
        }

        if (!LocalOnly)
        {
            LocalOnly = true;
        }
    }
}
