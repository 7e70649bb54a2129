/*
 * When it starts, it fills this layout with one container per hat from PUNHatReferenceManager.All,
 * and can put unlocked hats first. It selects the entry for the hat that the parent lobby player
 * has chosen. When forced navigation is on, the toggles of unlocked entries are linked into an
 * explicit grid of _expectedColumns columns, so controller input moves left, right, up and down
 * between them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(LayoutGroup))]
public class LobbyHatFiller : MonoBehaviour
{
    [SerializeField]
    private HatDescriptionUIContainer _hatDescriptionContainerPrefab = null;

    [SerializeField]
    private EventSystem _localEventSystem = null;

    [SerializeField]
    private bool _sortByUnlocked = true;

    [SerializeField]
    private bool _forcefullySetNavigation = true;

    [SerializeField]
    [HideInInspectorIfNot("_forcefullySetNavigation")]
    private int _expectedColumns = 3;

    void Start()
    {
        if (!_hatDescriptionContainerPrefab)
        {
            Debug.LogWarning("No hat description container assigned to Filler");
            return;
        }

        LobbyPlayer lobbyPlayer = GetComponentInParent<LobbyPlayer>();
        // OrderByDescending on a bool puts true, meaning unlocked, before false. LINQ ordering is
        // stable, so the source order holds within each group.
        var hats = _sortByUnlocked ? PUNHatReferenceManager.All.OrderByDescending(hatDesc => hatDesc.Unlocked).ToList() : PUNHatReferenceManager.All;

        List<Toggle> toggles = new List<Toggle>(hats.Count);
        foreach (HatDescription desc in hats)
        {
            HatDescriptionUIContainer container = Instantiate(_hatDescriptionContainerPrefab, transform);
            container.LinkedDescription = desc;

            // Only unlocked entries join the grid below. Locked entries keep whatever navigation
            // their prefab has.
            if ( _forcefullySetNavigation && desc.Unlocked)
            {
                toggles.Add(container.GetComponent<Toggle>());
            }

            if (lobbyPlayer && lobbyPlayer.Owner.Loadout.SelectedHat == desc)
            {
                if (!_localEventSystem)
                {
                    _localEventSystem = EventSystem.current;
                }
                _localEventSystem.SetSelectedGameObject(container.gameObject);
            }
        }

        if (_forcefullySetNavigation)
        {
            for (int i = 0; i < toggles.Count; i++)
            {
                Selectable toggleBase = toggles[i];
                Navigation navigation = toggleBase.navigation;
                navigation.mode = Navigation.Mode.Explicit;

                if (i + 1 < toggles.Count)
                {
                    navigation.selectOnRight = toggles[i + 1];
                }

                if (i > 0)
                {
                    navigation.selectOnLeft = toggles[i - 1];
                }

                // Grid indices count unlocked toggles only. With 3 columns and 7 toggles, index 4
                // goes up to index 1, and down would be index 7, which is out of range, so its
                // down link stays unset.
                if (i >= _expectedColumns)
                {
                    navigation.selectOnUp = toggles[i - _expectedColumns];
                }

                if (i + _expectedColumns < toggles.Count)
                {
                    navigation.selectOnDown = toggles[i + _expectedColumns];
                }

                toggleBase.navigation = navigation;
            }
        }
    }
}
