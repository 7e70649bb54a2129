/*
 * Shows shield effects on the client while an entity's shield is above zero. At client start it
 * removes itself if there is no health component; otherwise it subscribes to shield changes and
 * spawns the FX parented to the health component. A shield at or below zero stops and releases the
 * FMOD sound and destroys the visual; a rise from zero or below raises OnEnergyShieldActivated and
 * spawns them again if neither exists. OnDestroy unsubscribes and releases whatever is left.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class EnergyShieldActiveFX : EntitySubComponent
{
    #region Public Delegates
    public delegate void EnergyShieldActivated();
    #endregion

    #region Inspector Fields
    /// <summary>
    /// Effect description used to spawn both the visual and the sound instance.
    /// </summary>
    [SerializeField] private FXDescription _activeEnergyShieldFX;
    #endregion

    #region Private Fields
    private EventInstance _energyShieldActiveSFX;
    private GameObject _energyShieldActiveVFX;
    #endregion

    #region Public Event
    /// <summary>
    /// Raised just before the FX are spawned again when the shield rises from zero or below.
    /// </summary>
    public EnergyShieldActivated OnEnergyShieldActivated;
    #endregion

    #region Unity Methods
    protected override void StartClient()
    {
        base.StartClient();

        // Without a health component there is no shield to follow, so the component removes itself
        // before subscribing.
        if (!HasHealthComponent)
        {
            Destroy(this);
            return;
        }

        HealthComponent.OnShieldChangedEvent += OnEnergyShieldChanged;

        if (_activeEnergyShieldFX != null && _activeEnergyShieldFX.HasContent())
        {
            _activeEnergyShieldFX.SpawnFX(
                originPoint: transform.position,
                originDirection: transform.rotation,
                vfxInstance: out _energyShieldActiveVFX,
                sfxInstance: out _energyShieldActiveSFX,
                parent: HealthComponent.transform);
        }
    }

    public void OnDestroy()
    {
        // HealthComponent may be missing; StartClient may have destroyed this component
        // before subscribing.
        if (HasHealthComponent)
        {
            HealthComponent.OnShieldChangedEvent -= OnEnergyShieldChanged;
        }

        // The sound is stopped at once, released and its handle cleared, so later isValid checks
        // return false.
        if (_energyShieldActiveSFX.isValid())
        {
            _energyShieldActiveSFX.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _energyShieldActiveSFX.release();
            _energyShieldActiveSFX.clearHandle();
        }


        Destroy(_energyShieldActiveVFX);
        _energyShieldActiveVFX = null;
    }
    #endregion

    #region Callbacks
    private void OnEnergyShieldChanged(HealthComponent context, CoreEntity source, float previousShield, float newShield)
    {
        // Stopping and destroying come first, so the respawn check below sees the cleared handles.
        if (newShield <= 0)
        {
            if (_energyShieldActiveSFX.isValid())
            {
                _energyShieldActiveSFX.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                _energyShieldActiveSFX.release();
                _energyShieldActiveSFX.clearHandle();
            }

            Destroy(_energyShieldActiveVFX);
            _energyShieldActiveVFX = null;
        }

        if (previousShield <= 0)
        {
            // Spawning only when neither the sound nor the visual exists avoids stacking duplicate
            // effects.
            if (!_energyShieldActiveSFX.isValid() && _energyShieldActiveVFX == null)
            {
                OnEnergyShieldActivated?.Invoke();

                _activeEnergyShieldFX.SpawnFX(
                    originPoint: transform.position,
                    originDirection: transform.rotation,
                    vfxInstance: out _energyShieldActiveVFX,
                    sfxInstance: out _energyShieldActiveSFX,
                    parent: HealthComponent.transform);
            }
        }
    }
    #endregion
}
