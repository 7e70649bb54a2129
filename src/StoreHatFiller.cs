/*
 * When it starts, it adds one linked container under this layout for every hat marked
 * VisibleInStore, in PUNHatReferenceManager.All order. With _selectFirstLocked on, the first
 * visible hat that is still locked becomes the selected object of an EventSystem found among the
 * parents, or of EventSystem.current if none is found.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(LayoutGroup))]
public class StoreHatFiller : MonoBehaviour
{
    [SerializeField]
    private bool _selectFirstLocked = true;

    [SerializeField]
    private HatDescriptionUIContainer _hatDescriptionContainerPrefab = null;
    private EventSystem _localEventSystem = null;

    void Start()
    {
        if (!_hatDescriptionContainerPrefab)
        {
            Debug.LogWarning("No hat description container assigned to Filler");
            return;
        }

        // The local copy turns false after the first selection, so later locked hats do not take
        // the focus. Hats hidden from the store never count.
        bool shouldSelectFirst = _selectFirstLocked;
        foreach (HatDescription desc in PUNHatReferenceManager.All)
        {
            if (desc.VisibleInStore)
            {
                HatDescriptionUIContainer container = GameObject.Instantiate(_hatDescriptionContainerPrefab, transform);
                container.LinkedDescription = desc;

                if (shouldSelectFirst)
                {
                    if (!desc.Unlocked)
                    {
                        _localEventSystem = GetComponentInParent<EventSystem>();
                        if (!_localEventSystem)
                        {
                            _localEventSystem = EventSystem.current;
                        }
                        _localEventSystem.SetSelectedGameObject(container.gameObject);

                        shouldSelectFirst = false;
                    }
                }
            }
        }
    }
}
