/*
 * Feeds the health fraction into a parameter of an FMOD event that follows this object. Start
 * creates the instance, starts it paused, sets the initial fraction and subscribes to health
 * changes. The first change unpauses the event, so it stays silent until health changes once.
 */
using FMODUnity;
using UnityEngine;

[RequireComponent(typeof(HealthComponent))]
public class HealthBasedFmodEvent : MonoBehaviour
{
    public EventReference HealthEventReference;

    [ParamRef]
    [SerializeField]
    private string HealthParameter = "";

    private HealthComponent _healthComponent;

    private FMOD.Studio.EventInstance _healthInstance;

    private bool _startedInstance;

    private float _value = 1f;

    private void Start()
    {
        _healthComponent = GetComponent<HealthComponent>();
        // On failure it returns before subscribing, so HealthChanged never runs against an invalid
        // instance.
        if (!AudioManager.CreateAudioInstanceAtPos(HealthEventReference, base.transform.position, out _healthInstance, base.transform))
        {
            Debug.LogWarning("Failed to create health event for object " + base.gameObject.name);
            return;
        }
        _healthInstance.setPaused(paused: true);
        _healthInstance.start();
        SetHealthParameter();
        _healthComponent.OnHealthChangedEvent += HealthChanged;
    }

    private void HealthChanged(HealthComponent context, CoreEntity source, float previousHealth, float newHealth)
    {
        SetHealthParameter();
        // Unpausing only when paused makes every change after the first just update the parameter.
        _healthInstance.getPaused(out var paused);
        if (paused)
        {
            _healthInstance.setPaused(paused: false);
        }
    }

    private void SetHealthParameter()
    {
        // A fraction of max health; for example, 25 current and 100 max give 0.25.
        _value = _healthComponent.CurrentHealth / _healthComponent.MaxHealth;
        _healthInstance.setParameterByName(HealthParameter, _value);
    }

    private void OnDestroy()
    {
        if (_healthComponent)
        {
            _healthComponent.OnHealthChangedEvent -= HealthChanged;
        }
        _healthInstance.release();
    }
}
