/*
 * Spawns a floating damage label at the health component's pivot on each health change, provided a
 * prefab is set.
 */
using UnityEngine;

[RequireComponent(typeof(HealthComponent))]
public class FloatingHealthNumberSpawner : MonoBehaviour
{
    public FloatingDamageLabel FloatingDamageLabelPrefab;
    
    protected HealthComponent _healthComponent;

    private void Awake()
    {
        _healthComponent = GetComponent<HealthComponent>();
        _healthComponent.OnHealthChangedEvent += (HealthComponent context, CoreEntity source, float previousHealth,
            float newHealth) =>
        {
            if (FloatingDamageLabelPrefab)
            {
                FloatingDamageLabel label = Instantiate(FloatingDamageLabelPrefab, _healthComponent.PivotPosition, Quaternion.identity);
                // Passes the signed change, so health going from 80 to 65 gives -15 and healing
                // gives a positive value.
                label.SetValue(false, newHealth - previousHealth);
            }
        };
    }
}
