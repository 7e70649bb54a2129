/*
 * Sends a shock effect from each nozzle to the current aim point once firing starts, on the
 * client. TravelShock spawns one VFX per nozzle and moves each one along a line that is recomputed
 * every frame over _travelTime seconds. It then removes the VFX, explodes at the aim position and
 * asks the weapon to stop firing. If firing stops first, EndTravelShock destroys the VFX and stops
 * the routine, and there is no explosion.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Custom/WeaponMods/Shock Travel And Explode")]
public class ShockTravelAndExplode : WeaponMod
{
    /// <summary>
    /// Travel duration in seconds; the fraction moved is elapsed time / _travelTime.
    /// </summary>
    [SerializeField] protected float _travelTime = 1f;
    [SerializeField] protected FXDescription _travellingShockVFX;
    [SerializeField] protected ExplosionDescription _travelEndExplosion;

    /// <summary>
    /// Holds the running routine; TravelShock sets it to null when it completes.
    /// </summary>
    protected Coroutine _travellingShockRoutine;
    protected List<GameObject> _travellingShockVFXObjects = new();

    public override void ActivateWeaponModClient()
    {
        base.ActivateWeaponModClient();
        _ownerWeapon.OnStartFiring += StartTravelShock;
        _ownerWeapon.OnStopFiring += EndTravelShock;
    }

    public override void DisableWeaponModClient()
    {
        base.DisableWeaponModClient();
        _ownerWeapon.OnStartFiring -= StartTravelShock;
        _ownerWeapon.OnStopFiring -= EndTravelShock;

    }

    private void StartTravelShock(int slot)
    {
        _travellingShockRoutine = _owner.StartCoroutine(TravelShock());
    }

    private void EndTravelShock(int slot)
    {
        // Only a routine that is still running needs cleanup; once it has finished the field is
        // null and this does nothing.
        if (_travellingShockRoutine != null)
        {
            for (int i = 0; i < _travellingShockVFXObjects.Count; i++)
            {
                Destroy(_travellingShockVFXObjects[i]);
            }
            _travellingShockVFXObjects.Clear();
            _owner.StopCoroutine(_travellingShockRoutine);
        }
    }

    private System.Collections.IEnumerator TravelShock()
    {
        float startTime = Time.time;
        for (int i = 0; i < _owner.AnimationComponent.GetNozzleCount(WeaponSlot); i++)
        {
            GameObject spawnedVFX;
            _travellingShockVFX.SpawnFX(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), _owner.AnimationComponent.GetNozzleRotation(WeaponSlot, i), out spawnedVFX);
            _travellingShockVFXObjects.Add(spawnedVFX);
        }

        while (Time.time < startTime + _travelTime)
        {
            for (int i = 0; i < _travellingShockVFXObjects.Count; i++)
            {
                // Each VFX is skipped when it has been destroyed or when the owner's components
                // are gone.
                if (_travellingShockVFXObjects[i] && _owner.AnimationComponent && _owner.AimingComponent)
                {
                    // Both ends are read every frame, so the shock follows a moving nozzle and
                    // aim. At 0.5 s of a 1 s travel it sits halfway between them.
                    _travellingShockVFXObjects[i].transform.position = Vector2.Lerp(_owner.AnimationComponent.GetNozzlePosition(WeaponSlot, i), _owner.AimingComponent.GetCurrentAimPos(WeaponSlot), (Time.time - startTime) / _travelTime);
                }
            }

            yield return null;
        }

        for (int i = 0; i < _travellingShockVFXObjects.Count; i++)
        {
            Destroy(_travellingShockVFXObjects[i]);
        }
        _travellingShockVFXObjects.Clear();

        // The explosion uses the aim position at the end of travel, not where the shock started.
        _travelEndExplosion.Explode(_owner.AimingComponent.GetCurrentAimPos(WeaponSlot), Vector2.up, _owner);

        // Cleared before asking the weapon to stop, so a stop raised by that call does not repeat
        // the cleanup.
        _travellingShockRoutine = null;

        _ownerWeapon.WantToStopFiring(false);

    }

}
