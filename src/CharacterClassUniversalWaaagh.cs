/*
 * Base class for WAAAGH rage mode. SetOwner subscribes to the owner's WAAAGHComponent start and
 * rage-change events. Reaching MaxRage spawns ready FX, and the handles are kept in fields.
 * Starting WAAAGH tears that FX down, then applies a movement modifier, scale and color overlays,
 * weapon WAAAGH, invincibility, frozen rage, cleared status effects and music. A coroutine ends it
 * after _waaaghDuration through the component, and OnEndWaaagh reverses these changes.
 */
using System.Collections;
using FMOD.Studio;
using STOP_MODE = FMOD.Studio.STOP_MODE;
using UnityEngine;

[CreateAssetMenu(fileName = "Class_UniversalWaaagh", menuName = "Custom/Character Classes/Base Waaagh Class")]
public class CharacterClassUniversalWaaagh : CharacterClass
{
    [Header("WAAAGH mode")]
    [Tooltip("The duration of the rage mode")]
    [SerializeField] protected float _waaaghDuration = 5.0f;

    [Header("FX")]
    public FXDescription WaaaghStartFX;
    public FXDescription WaaaghReadyFX;
    /// <summary>
    /// Handles from the ready FX spawn, kept so OnStartWaaagh can stop the sound immediately and
    /// destroy the visual.
    /// </summary>
    private EventInstance _waaaghReadyEventInstance;
    private GameObject _vfxObject;
    [Header("Control")]
    [SerializeField] protected float _knockbackModifierInWAAAAGH = .3f;
    [Header("Visuals")]
    [SerializeField] protected float _waaaghScale = 1.1f;
    [SerializeField] protected float _scaleChangeBlendInTime = .5f;
    [SerializeField] protected Color _waaaghColor = Color.white;
    [SerializeField] protected int _scalePriority;
    [SerializeField] protected int _colorPriority;
    /// <summary>
    /// Handles returned by the controllers. OnEndWaaagh passes them back to remove exactly these
    /// overlays.
    /// </summary>
    protected ScaleControl _waaaghScaleId;
    protected ColorControl _waaaghColorId;
    public bool WaaaghIsActive { get; protected set; }

    public override void SetOwner(CoreEntity newOwner)
    {
        base.SetOwner(newOwner);

        _owner.WaaaghComponent.OnWaaaghStart += OnStartWaaagh;
        _owner.WaaaghComponent.OnRageChange += OnWaaaghChange;
    }

    /// <summary>
    /// Fires only on the crossing: with MaxRage 100, going from 90 to 100 spawns the FX, but going
    /// from 100 to 100 or 100 to 110 does not.
    /// </summary>
    public virtual void OnWaaaghChange(WAAAGHComponent waaaghComponent, float previousRage, float newRage)
    {
        if (newRage >= waaaghComponent.MaxRage && previousRage < waaaghComponent.MaxRage &&
            WaaaghReadyFX != null && WaaaghReadyFX.HasContent())
        {
            WaaaghReadyFX.SpawnFX(_owner.AimingComponent.SensePosition, Quaternion.identity, Vector2.one, out _vfxObject, out _waaaghReadyEventInstance, _owner.transform);
        }
    }

    public virtual void OnStartWaaagh(WAAAGHComponent comp)
    {
        // WaaaghIsActive blocks a second start while one is running, so overlays and coroutines
        // are not stacked.
        if (WaaaghIsActive)
        {
            return;
        }

        if (_waaaghReadyEventInstance.isValid())
        {
            _waaaghReadyEventInstance.stop(STOP_MODE.IMMEDIATE);
        }

        if (_vfxObject != null)
        {
            Destroy(_vfxObject);
            _vfxObject = null;
        }
            
        if (_owner.HasMovementController)
        {
            // Registered with this instance as the source, which OnEndWaaagh uses to remove it
            // again. The last argument passes _knockbackModifierInWAAAAGH.
            _owner.MovementController.AddMovementModifier(this, Vector2.one, false, 1.0f, _knockbackModifierInWAAAAGH);
        }

        WaaaghStartFX?.SpawnFX(_owner.AimingComponent.SensePosition, Quaternion.identity, _owner.transform);

        if (_owner.HasAnimationComponent)
        {
            if (_owner.AnimationComponent.ScaleController)
            {
                // Scale and color blend in over the same _scaleChangeBlendInTime, and the returned
                // handles are stored for removal.
                _waaaghScaleId = _owner.AnimationComponent.ScaleController.AddActiveScale(new ScaleControl(_scalePriority, _waaaghScale), _scaleChangeBlendInTime);
            }

            if (_owner.AnimationComponent.ColorController)
            {
                _waaaghColorId = _owner.AnimationComponent.ColorController.AddActiveColor(new ColorControl(_colorPriority, _waaaghColor), _scaleChangeBlendInTime);
            }
        }

        _owner.WeaponManagerComponent.StartWaaagh();
        _owner.HealthComponent.SetInvincibility(true);
        _owner.WaaaghComponent.SetRageFrozen(true);

        _owner.DamageEffectHandlerComponent.EndAllStatusEffects();

        if (AudioManager.Instance)
        {
            AudioManager.Instance.StartWaaaghMusic(_owner.WaaaghComponent);
        }

        WaaaghIsActive = true;

        // A ScriptableObject cannot run coroutines itself, so CoroutineAssistant runs the timer.
        CoroutineAssistant.AssistCoroutine(EndWaaaghRoutine());
    }

    protected IEnumerator EndWaaaghRoutine()
    {
        // The WAAAGH lasts a fixed time. The component is told to end first, then this class
        // undoes its own effects.
        yield return new WaitForSeconds(_waaaghDuration);

        _owner.WaaaghComponent.EndWaaagh();

        OnEndWaaagh();
    }

    public virtual void OnEndWaaagh()
    {
        if (_owner.HasMovementController)
        {
            _owner.MovementController.RemoveMovementModifier(this);
        }

        if (_owner.HasAnimationComponent)
        {
            if (_owner.AnimationComponent.ScaleController)
            {
                _owner.AnimationComponent.ScaleController.RemoveActiveScale(_waaaghScaleId, _scaleChangeBlendInTime);
            }

            if (_owner.AnimationComponent.ColorController)
            {
                _owner.AnimationComponent.ColorController.RemoveActiveColor(_waaaghColorId, _scaleChangeBlendInTime);
            }
        }

        WaaaghIsActive = false;

        _owner.WaaaghComponent.SetRageFrozen(false);
        _owner.WeaponManagerComponent.StopWaaagh();
        _owner.HealthComponent.SetInvincibility(false);

        AudioManager.Instance?.EndWaaaghMusic(_owner.WaaaghComponent);
    }

    /// <summary>
    /// Removes only the start handler, and checks the owner and component with Unity's bool
    /// conversion so destroyed objects are skipped.
    /// </summary>
    private void OnDestroy()
    {
        if (_owner && _owner.WaaaghComponent)
            _owner.WaaaghComponent.OnWaaaghStart -= OnStartWaaagh;
    }
}
