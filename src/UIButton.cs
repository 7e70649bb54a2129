/*
 * Abstract base for buttons. Awake adds the subclass action OnButtonPress and then the click sound
 * to the Button's onClick, and pointer enter plays the hover sound. OnDestroy removes both
 * listeners. UIButtonSFX has an empty action, so it only makes sounds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FMODUnity;
using FMOD.Studio;

[RequireComponent(typeof(Button))]
public abstract class UIButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    protected Button _button;

    [Header("Sound")]
    [Header("OnClick")]
    public EventReference SFXReferenceOnClick;

    [Header("OnHover")]
    public EventReference SFXReferenceOnHover;

    /// <summary>
    /// Runs before the click sound because its listener is added first.
    /// </summary>
    public abstract void OnButtonPress();

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        PlaySFXOnHover();
    }
    public virtual void OnPointerExit(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Subclasses overriding Awake or OnDestroy must call the base, or the listeners are never
    /// added or removed.
    /// </summary>
    protected virtual void Awake()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(OnButtonPress);
        _button.onClick.AddListener(PlaySFXOnClick);
    }

    public virtual void PlaySFXOnClick()
    {
        PlaySFX(SFXReferenceOnClick);
    }

    public virtual void PlaySFXOnHover()
    {
        PlaySFX(SFXReferenceOnHover);
    }

    public void PlaySFX(EventReference SFXReference)
    {
        // Returns early for an unset reference before any FMOD lookup.
        if (SFXReference.IsNull)
        {
            return;
        }

        RuntimeManager.StudioSystem.getEventByID(SFXReference.Guid, out EventDescription sfxID);

        if (!sfxID.isValid())
        {
            return;
        }

        EventInstance instance = RuntimeManager.CreateInstance(SFXReference);

        if (instance.isValid())
        {
            instance.start();
            // Released right after start, so FMOD frees the instance once it finishes.
            instance.release();
        }
    }

    protected virtual void OnDestroy()
    {
        _button.onClick.RemoveListener(OnButtonPress);
        _button.onClick.RemoveListener(PlaySFXOnClick);
    }
}
    /// <summary>
    /// used to produce sounds
    /// </summary>
    public class UIButtonSFX : UIButton
    {
        /// <summary>
        /// Does nothing, so a press only plays the click sound wired in the base Awake.
        /// </summary>
        public override void OnButtonPress()
        {
        }
    }
