/*
 * When it starts, it adds one container per hat from PUNHatReferenceManager.All under this layout
 * and links the hat to it, choosing the unlocked or locked prefab by the hat's Unlocked flag. With
 * sorting on, unlocked hats come first. If either prefab is missing, it only logs a warning.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(LayoutGroup))]
public class ProfileHatFiller : MonoBehaviour
{
    [SerializeField]
    private bool _sortByUnlocked = true;

    [SerializeField]
    private HatDescriptionUIContainer _lockedHatDescriptionContainerPrefab = null;

    [SerializeField]
    private HatDescriptionUIContainer _unlockedHatDescriptionContainerPrefab = null;

    void Start()
    {
        if (!_lockedHatDescriptionContainerPrefab || !_unlockedHatDescriptionContainerPrefab)
        {
            Debug.LogWarning("No hat description container assigned to Filler");
            return;
        }

        foreach (HatDescription desc in (_sortByUnlocked ? PUNHatReferenceManager.All.OrderByDescending(hatDesc => hatDesc.Unlocked).ToList() : PUNHatReferenceManager.All))
        {
            HatDescriptionUIContainer container = Instantiate(desc.Unlocked ? _unlockedHatDescriptionContainerPrefab : _lockedHatDescriptionContainerPrefab, transform);
            container.LinkedDescription = desc;
        }
    }
}
