/*
 * Base class for UI parts that show one hat description, taken from the nearest
 * HatDescriptionUIContainer among the parents. On enable it finds the container, applies any
 * description that is already linked, and subscribes to the container's link and purchase events.
 * Subclasses fill in LinkHatDescription and may override OnHatBought. Both subscriptions are
 * removed in OnDestroy.
 */
using UnityEngine;

public abstract class AbstractHatDescriptionUIComponent : MonoBehaviour
{
    protected HatDescriptionUIContainer _uIContainer;
    protected HatDescription _hatDescription;

    protected abstract void LinkHatDescription(HatDescription desc);

    private void OnEnable()
    {
        _uIContainer = GetComponentInParent<HatDescriptionUIContainer>();
        if (!_uIContainer)
        {
            return;
        }
        if (_uIContainer.LinkedDescription)
        {
            OnLinkHatDescription(_uIContainer.LinkedDescription);
        }
        _uIContainer.OnLinkedHatDescription += OnLinkHatDescription;
        _uIContainer.OnHatBoughtEvent += OnHatBought;
    }

    private void OnLinkHatDescription(HatDescription desc)
    {
        // Linking the same description again is ignored, so subclasses refresh only when the hat
        // actually changes.
        if (_hatDescription == desc)
        {
            return;
        }
        _hatDescription = desc;
        LinkHatDescription(_hatDescription);
    }

    protected virtual void OnHatBought()
    {

    }

    private void OnDestroy()
    {
        if (_uIContainer)
        {
            _uIContainer.OnLinkedHatDescription -= OnLinkHatDescription;
        }
        if (_uIContainer)
        {
            _uIContainer.OnHatBoughtEvent -= OnHatBought;
        }

    }
}
