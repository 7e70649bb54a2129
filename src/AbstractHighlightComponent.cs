using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary> Abstract class for all highlighting components </summary>
[RequireComponent(typeof(Selectable))]
public abstract class AbstractHighlightComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    /// <summary> Setting up the SFX for being clicked and highlighted </summary>
    [Header("Sound"), Header("OnClick")]
    public EventReference SFXReferenceOnClick = new EventReference();
    [Header("OnHover")]
    public EventReference SFXReferenceOnHover = new EventReference();

    /// <summary> Bool telling us if we should show the highlight when we are selected </summary>
    [SerializeField] protected bool _showOnSelected = true;

    /// <summary> Bool telling us if we should show the highlight when we are hovered </summary>
    [SerializeField] protected bool _showOnHovered = true;

    /// <summary> Bool telling us if this component is currently selected </summary>
    protected bool _selected = false;

    /// <summary> Bool telling us if this component is currently hovered </summary>
    protected bool _hovered = false;

    /// <summary> The unity event system this is parented to </summary>
    protected EventSystem _parentEventSystem;

    /// <summary> How we should alter this component based on its state to show or hide highlighting </summary>
    protected abstract void UpdateHighlight();

    /// <summary> Setting up the highlight state </summary>
    protected virtual void Start()
    {
        // An event system above this object in the hierarchy takes priority; the global current
        // one is only a fallback.
        _parentEventSystem = GetComponentInParent<EventSystem>();
        if (!_parentEventSystem)
        {
            _parentEventSystem = EventSystem.current;
        }
        if (_parentEventSystem)
        {
            // Selection is read at start because an object selected before this component runs
            // never receives OnSelect.
            _selected = _parentEventSystem.currentSelectedGameObject == gameObject;
        }

        UpdateHighlight();
    }

    /// <summary> Handling the pointer entering this input element </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        _hovered = true;
        UpdateHighlight();
        PlaySFXOnHover();
    }

    /// <summary> Handling the pointer leaving this UI element </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        _hovered = false;
        UpdateHighlight();
    }

    /// <summary> Handling this element being selected in the GUI </summary>
    public void OnSelect(BaseEventData eventData)
    {
        _selected = true;
        UpdateHighlight();

        // Selection by pointer plays the click sound, while selection by keyboard or gamepad
        // navigation plays the hover sound, so moving through menus sounds like hovering.
        if (eventData != null && eventData is PointerEventData)
        {
            PlaySFXOnClick();
        }
        else
        {
            PlaySFXOnHover();
        }
    }

    /// <summary> Handling this element being deselected in the GUI </summary>
    public void OnDeselect(BaseEventData eventData)
    {
        _selected = false;
        UpdateHighlight();

        // Deselecting only makes a sound when a pointer caused it.
        if (eventData != null && eventData is PointerEventData)
        {
            PlaySFXOnClick();
        }
    }

    /// <summary> Checks to see if this component should be showing its highlight </summary>
    protected bool ShouldShowHighlight()
    {
        return (_selected && _showOnSelected) || (_hovered && _showOnHovered);
    }

    /// <summary> Plays any configured SFX for when the object was selected </summary>
    protected virtual void PlaySFXOnClick()
    {
        PlaySFX(SFXReferenceOnClick);
    }

    /// <summary> Plays any configured SFX for when hte object was highlighted </summary>
    protected virtual void PlaySFXOnHover()
    {
        PlaySFX(SFXReferenceOnHover);
    }

    protected void PlaySFX(EventReference SFXReference)
    {
        // An unset reference or an event missing from the loaded banks is skipped silently, so a
        // control with no sound configured is valid.
        if (SFXReference.IsNull)
        {
            return;
        }

        EventDescription description;
        RuntimeManager.StudioSystem.getEventByID(SFXReference.Guid, out description);
        if (!description.isValid())
        {
            return;
        }

        FMOD.Studio.EventInstance eventInstance = RuntimeManager.CreateInstance(SFXReference);
        if (eventInstance.isValid())
        {
            eventInstance.start();
            // Releasing right after start lets FMOD free the instance once it finishes playing,
            // which suits one-shot sounds.
            eventInstance.release();
        }

    }
}
