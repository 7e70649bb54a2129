/*
 * Shows an owner's energy shield as an image fill and hides itself while the shield is empty.
 * SetOwner subscribes UpdateShield to shield changes and applies the current value once.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyShieldBar : OwnedEntityUI
{
    [SerializeField]
    protected Image _shieldImage;

    public override void SetOwner(CoreEntity owner)
    {
        base.SetOwner(owner);
        var healthComponent = owner.HealthComponent;
        if (healthComponent == null)
        {
            Debug.LogError(owner.name + ": HEALTH == NULL");
            return;
        }

        healthComponent.OnShieldChangedEvent += UpdateShield;
        UpdateShield(healthComponent);
    }

    protected virtual void UpdateShield(
        HealthComponent context,
        CoreEntity source = null,
        float prevEnergy = 0f,
        float newEnergy = 0f)
    {
        if (_shieldImage)
        {
            // Example: 25 current of 100 max gives a fill of 0.25.
            _shieldImage.fillAmount = context.CurrentShieldHealth / context.MaxShieldHealth;
        }
        else
        {
            Debug.LogError("Shield Image was not assigned in editor!");
        }
        // Deactivating the object keeps the event subscription, so a later shield gain reactivates
        // the bar.
        gameObject.SetActive(context.CurrentShieldHealth > 0);
    }
    
}
