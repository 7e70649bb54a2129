/*
 * Drives a SlowFillingSlicedImage from an owner's shield. SetOwner checks the bar and health
 * component, subscribes UpdateShield to shield changes and sets the starting fill through
 * ForceFillAmount; later changes assign FillAmount. The stored health component lets OnDestroy
 * remove the handler.
 */
using UnityEngine;

public class EnergyShieldVisualization : OwnedEntityUI
{
    [Header("Scene objects")]
    [SerializeField]
    protected SlowFillingSlicedImage _energyShieldBar;

    protected HealthComponent _ownerHealthComp;
    
    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);

        if (_energyShieldBar == null)
        {
            Debug.LogWarning(owner.name + ": Energy shield bar visualization does not have a healthbar assigned in the editor");
            return;
        }

        if (!owner.HasHealthComponent)
        {
            Debug.LogWarning(owner.name + ": No healthComponent to add the visualizer to");
            // Destroys only this component, not the GameObject.
            Destroy(this);
            return;
        }

        _ownerHealthComp = owner.HealthComponent;

        _ownerHealthComp.OnShieldChangedEvent += UpdateShield;

        if (_ownerHealthComp.MaxShieldHealth > 0)
        {
            _energyShieldBar.ForceFillAmount(_ownerHealthComp.CurrentShieldHealth / _ownerHealthComp.MaxShieldHealth);
        }
        else
        {
            // An owner with no shield capacity gets the bar hidden, though UpdateShield stays
            // subscribed.
            _energyShieldBar.gameObject.SetActive(false);
        }
    }

    public void Disable() 
    {
        _energyShieldBar.gameObject.SetActive(false);
    }
    
    protected void OnDestroy()
    {
        if (_ownerHealthComp)
        {
            _ownerHealthComp.OnShieldChangedEvent -= UpdateShield;
        }
    }
    
    protected virtual void UpdateShield(HealthComponent healthComp, CoreEntity source = null, float prevHealth = 0f, float newHealth = 0f)
    {
        // Example: 30 of 60 shield gives 0.5.
        _energyShieldBar.FillAmount = healthComp.CurrentShieldHealth / healthComp.MaxShieldHealth;
    }
}
