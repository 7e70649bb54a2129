/*
 * Holds the hat description that one UI entry shows and reports each new value through
 * OnLinkedHatDescription, so listeners can refresh the entry.
 */
using UnityEngine;


using static PUNHatReferenceManager;

public class HatDescriptionUIContainer : MonoBehaviour
{
    public delegate void OnHatBought();
    public OnHatBought OnHatBoughtEvent;

    public delegate void OnLinkedHatDescriptionEvent(HatDescription desc);
    public OnLinkedHatDescriptionEvent OnLinkedHatDescription;

    protected HatDescription _linkedDescription = null;

    public HatDescription LinkedDescription
    {
        get
        {
            return _linkedDescription;
        }
        set
        {
            // Assigning the description the entry already holds raises no event.
            if (value == _linkedDescription)
            {
                return;
            }

            _linkedDescription = value;
            OnLinkedHatDescription?.Invoke(_linkedDescription);
        }
    }
}
