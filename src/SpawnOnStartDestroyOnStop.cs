/*
 * Takes over the weapon's want-to-fire input. The first start request spawns DamageObject under
 * the owner, with optional FX, and marks the mod as charging. When a MeleeWeapon reports that its
 * melee has stopped, or when the mod is disabled, the spawned object is removed. Removal goes
 * through its ProjectileComponent when it has one, otherwise a plain Destroy.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Custom/WeaponMods/SpawnOnStartDestroyOnStop")]
public class SpawnOnStartDestroyOnStop : WeaponMod
{
    public GameObject DamageObject;
    public FXDescription FxOnSpawnObject;

    private GameObject _spawnedObject;
    private bool _charging = false;

    #region override default methods
    public override void ActivateWeaponModClient()
    {
        base.ActivateWeaponModClient();

        if (_ownerWeapon != null && _ownerWeapon is MeleeWeapon)
        {
            (_ownerWeapon as MeleeWeapon).OnMeleeStop += OnMeleeStop;
        }
    }

    /// <summary>
    /// Tells the weapon that this mod handles want-to-fire instead of the default.
    /// </summary>
    public override bool OverridesWantFire => true;

    public override void StartWantToFireOverride()
    {
        base.StartWantToFireOverride();
        // While charging, repeated start requests neither spawn a second object nor raise the
        // event again.
        if (!_charging)
        {
            StartCharge();
            OnStartWantToFireOverrideEvent?.Invoke();
        }
    }

    public override void StopWantToFireOverride(bool force)
    {
        base.StopWantToFireOverride(force);

        OnStopWantToFireOverrideEvent?.Invoke(force);
    }




    private void OnMeleeStop(int slot)
    {
        if (_charging)
        {
            _charging = false;
            // A projectile is destroyed through its own component; anything else is destroyed
            // directly.
            ProjectileComponent projectileComponent = _spawnedObject != null ? _spawnedObject.GetComponent<ProjectileComponent>() : null;
            if (projectileComponent)
            {
                projectileComponent.DestroyProjectile();
            }
            else if (_spawnedObject != null)
            {
                Destroy(_spawnedObject);
            }
        }
    }

    private void StartCharge()
    {
        // Without an aiming component nothing is spawned, but _charging is still set so
        // OnMeleeStop resets it.
        if (_owner.HasAimingComponent)
        {
            _spawnedObject = Instantiate(DamageObject, _owner.AimingComponent.SensePosition, Quaternion.identity, _owner.transform);
        }
        _charging = true;

        if (_owner.HasAimingComponent && FxOnSpawnObject != null && FxOnSpawnObject.HasContent())
        {
            FxOnSpawnObject.SpawnFX(_owner.AimingComponent.SensePosition, Quaternion.identity, _owner.transform);
        }
    }

    public override void DisableWeaponModClient()
    {
        base.DisableWeaponModClient();

        if (_ownerWeapon != null && _ownerWeapon is MeleeWeapon)
        {
            (_ownerWeapon as MeleeWeapon).OnMeleeStop -= OnMeleeStop;
        }
        // Ends any charge and raises a forced stop, so nothing spawned is left behind after
        // unequipping.
        OnMeleeStop(0);
        OnStopWantToFireOverrideEvent?.Invoke(true);
    }
    #endregion





}
